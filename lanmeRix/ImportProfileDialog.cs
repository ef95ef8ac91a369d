/*
 * A two-page modal dialog. On the first page the user gives a folder path, and ProfileImport.Scan
 * turns it into an ImportScan of candidate players. The second page lists those candidates as
 * CandidateRow controls inside a CandidateList and asks for a nickname. One primary button drives
 * both steps through Next, which acts according to whichever page is visible. The player page only
 * appears after a Scan succeeds, because ShowPlayerPage, OnCandidateSelected and Import all read
 * the scan and scannedPath fields that Scan sets. Import hands the work to ProfileImport.Import,
 * reloads the store's current profile and closes with OK; if it fails, it shows the error and
 * stays open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using lanmeRix.Core;
using lanmeRix.Ui;

namespace lanmeRix
{
    // Imports the profile and stats of an old bgIW5 game install (one that may have had a different
    // PlayerID) into this launcher's profile store. Player files can hold more than one player's
    // data, so the dialog scans first and lets the user pick whose PlayerID to bring over; only that
    // player's files are copied into the new per-ID profile, the source folder is never modified.
    internal sealed class ImportProfileDialog : ThemedForm
    {
        /// <summary>
        /// Client width shared by both pages and the footer, and the base for the inner widths. For
        /// example, Width96 - 48 = 572 leaves a 24-pixel margin on each side.
        /// </summary>
        private const int Width96 = 620;

        /// <summary>
        /// Used to check whether a profile directory already exists for a PlayerID, and as the
        /// target that Import writes into.
        /// </summary>
        private readonly ProfileStore profileStore;
        /// <summary>
        /// The active profile. Its PlayerId marks the "current" row and is the second choice for
        /// the default selection; its Nickname is the fallback nickname suggestion.
        /// </summary>
        private readonly PlayerProfile current;

        private readonly Panel sourcePage;
        private readonly InputBox pathBox;
        private readonly Label sourceError;
        private readonly Panel playerPage;
        private readonly Label foundLabel;
        private readonly CandidateList candidateList;
        private readonly InputBox nicknameBox;
        private readonly Label nicknameHint;
        private readonly Label summary;
        private readonly NeonButton backButton;
        private readonly NeonButton primaryButton;

        /// <summary>
        /// Null until a Scan returns without throwing, and replaced by each later scan, including
        /// one that finds zero candidates.
        /// </summary>
        private ImportScan scan;
        /// <summary>
        /// The trimmed path from the last scan that found at least one candidate, passed on to
        /// ProfileImport.Import. Editing the box after going Back doesn't change it until another
        /// scan succeeds.
        /// </summary>
        private string scannedPath;

        public ImportProfileDialog(ProfileStore profileStore, PlayerProfile current)
        {
            this.profileStore = profileStore;
            this.current = current;

            Text = "Import a player profile";
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            // Paired with EndLayout at the end of the constructor, which is given Width96 and the
            // footer's bottom edge.
            BeginLayout();

            Controls.Add(CreateLabel("Import a player profile", Theme.SemiboldFont(14f), Theme.Text,
                new Rectangle(24, 20, 500, 30), Theme.Background));
            Label intro = CreateLabel("Bring your PlayerID, stats and public profile over from an old bgIW5 game folder. " +
                "Only the files of the player you choose are copied; the old folder isn't changed.", Theme.Font(9f, FontStyle.Regular), Theme.TextMuted,
                new Rectangle(24, 54, Width96 - 48, 40), Theme.Background);
            // Turned off so this two-sentence text isn't cut short with an ellipsis inside its
            // 40-pixel-high box.
            intro.AutoEllipsis = false;
            Controls.Add(intro);

            // First page: find a player folder.
            sourcePage = new Panel { Bounds = new Rectangle(0, 100, Width96, 300), BackColor = Theme.Background };
            sourcePage.Controls.Add(CreateLabel("Old Modern Warfare 3 folder with bgIW5, or its bgData folder", Theme.Font(8.5f, FontStyle.Regular), Theme.TextMuted,
                new Rectangle(24, 4, 500, 18), Theme.Background));
            // Prefilled with the process's current directory, so a launcher started from inside a
            // game folder can scan it without typing.
            pathBox = new InputBox
            {
                Bounds = new Rectangle(24, 22, 462, 34),
                BackColor = Theme.Background,
                Text = Environment.CurrentDirectory,
                Placeholder = @"e.g. D:\Games\Modern Warfare 3"
            };
            // Any edit clears the error text. The box's Error flag stays set until the next scan
            // that doesn't throw.
            pathBox.TextChanged += (sender, e) => sourceError.Text = "";
            sourcePage.Controls.Add(pathBox);
            NeonButton browseButton = new NeonButton
            {
                Text = "Browse",
                Icon = "\uED25",
                BackColor = Theme.Background,
                Bounds = new Rectangle(494, 23, 102, 32)
            };
            browseButton.Click += (sender, e) => Browse();
            sourcePage.Controls.Add(browseButton);
            sourceError = CreateLabel("", Theme.Font(9f, FontStyle.Regular), Theme.Blend(Theme.Error, Theme.Text, 0.2f), new Rectangle(24, 64, Width96 - 48, 40),
                Theme.Background);
            sourceError.AutoEllipsis = false;
            sourcePage.Controls.Add(sourceError);
            // Static text that tells the user what the import copies; nothing in the dialog reads
            // it back.
            InfoList whatWeCopy = new InfoList
            {
                Bounds = new Rectangle(24, 112, Width96 - 48, 120),
                Lines = new[]
                {
                    "Your PlayerID: imported stats only work under the ID they were made with",
                    "Stats, class setups and recent servers  (bgData\\Profiles\\<id>)",
                    "Your public profile and playercard  (bgData\\Public\\<id>_*)",
                    "Other players' files on a former host stay where they are",
                }
            };
            sourcePage.Controls.Add(whatWeCopy);
            Controls.Add(sourcePage);

            // Second page: the player folder scan and its choice.
            playerPage = new Panel { Bounds = new Rectangle(0, 100, Width96, 300), BackColor = Theme.Background, Visible = false };
            foundLabel = CreateLabel("", Theme.Font(8.5f, FontStyle.Regular), Theme.TextMuted, new Rectangle(24, 4, Width96 - 48, 18), Theme.Background);
            playerPage.Controls.Add(foundLabel);
            candidateList = new CandidateList { Bounds = new Rectangle(24, 24, Width96 - 48, 176) };
            // Selected raises this on every assignment, so the nickname suggestion and the summary
            // follow each choice.
            candidateList.SelectionChanged += (sender, e) => OnCandidateSelected();
            playerPage.Controls.Add(candidateList);
            playerPage.Controls.Add(CreateLabel("Nickname", Theme.Font(8.5f, FontStyle.Regular), Theme.TextMuted, new Rectangle(24, 212, 200, 18), Theme.Background));
            // MaxLength caps what can be typed, but Nickname.Validate still decides whether the
            // text is acceptable.
            nicknameBox = new InputBox { Bounds = new Rectangle(24, 230, 250, 34), BackColor = Theme.Background, MaxLength = 64 };
            // Every edit re-validates the nickname, which can enable or disable the Import button.
            nicknameBox.TextChanged += (sender, e) => UpdateSummary();
            playerPage.Controls.Add(nicknameBox);
            nicknameHint = CreateLabel("", Theme.Font(8.25f, FontStyle.Regular), Theme.TextDim, new Rectangle(24, 267, 250, 18), Theme.Background);
            playerPage.Controls.Add(nicknameHint);
            summary = CreateLabel("", Theme.Font(8.75f, FontStyle.Regular), Theme.TextMuted, new Rectangle(296, 212, Width96 - 320, 76), Theme.Background);
            summary.AutoEllipsis = false;
            playerPage.Controls.Add(summary);
            Controls.Add(playerPage);

            // The pages span y 100 to 400, so the footer starts 12 pixels below them and ends at
            // 476, which becomes the form height passed to EndLayout.
            Panel footer = new Panel { Bounds = new Rectangle(0, 412, Width96, 64), BackColor = Theme.Surface };
            Controls.Add(footer);
            backButton = new NeonButton { Text = "Back", Style = NeonButtonStyle.Ghost, BackColor = Theme.Surface, Bounds = new Rectangle(16, 14, 90, 36), Visible = false };
            backButton.Click += (sender, e) => ShowSourcePage();
            footer.Controls.Add(backButton);
            primaryButton = new NeonButton { Text = "Find players", Style = NeonButtonStyle.Primary, BackColor = Theme.Surface, Bounds = new Rectangle(456, 14, 140, 36) };
            primaryButton.Click += (sender, e) => Next();
            footer.Controls.Add(primaryButton);
            // Placed 12 pixels left of the primary button: 456 - 12 - 100 = 344. Its DialogResult
            // closes the modal form without running Import, so ImportedProfile stays null.
            NeonButton cancelButton = new NeonButton { Text = "Cancel", DialogResult = DialogResult.Cancel, BackColor = Theme.Surface, Bounds = new Rectangle(primaryButton.Left - 12 - 100, 14, 100, 36) };
            footer.Controls.Add(cancelButton);
            // Enter clicks the primary button and Escape clicks Cancel.
            AcceptButton = primaryButton;
            CancelButton = cancelButton;
            ActiveControl = primaryButton;

            EndLayout(Width96, footer.Bottom);
        }

        // The player the user imported; null when they cancelled.
        public PlayerProfile ImportedProfile { get; private set; }

        /// <summary>
        /// Number of entries in the report of the successful import; stays 0 otherwise.
        /// </summary>
        public int ImportedFileCount { get; private set; }

        private void Browse()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = "Choose the old Modern Warfare 3 folder (or its bgData folder)";
                dialog.ShowNewFolderButton = false;
                // The browser starts at the typed path only when that names an existing directory.
                if (Directory.Exists(pathBox.Text)) dialog.SelectedPath = pathBox.Text;
                // Only OK replaces the text; the TextChanged handler then clears any old error.
                if (dialog.ShowDialog(this) == DialogResult.OK) pathBox.Text = dialog.SelectedPath;
            }
        }

        // The button does double duty: finds the player folders on the first page, then imports.
        private void Next()
        {
            // Visibility of the source page is the only state that tells the two steps apart.
            if (sourcePage.Visible) Scan();
            else Import();
        }

        private void Scan()
        {
            // Trimming lets a path pasted with surrounding spaces still scan.
            string path = pathBox.Text.Trim();
            try
            {
                // A ProfileImportException's message is shown to the user exactly as it is.
                scan = ProfileImport.Scan(path);
            }
            catch (ProfileImportException ex)
            {
                sourceError.Text = ex.Message;
                pathBox.Error = true;
                return;
            }
            // Cleared even when the scan finds nobody; in that case only the error text reports
            // the problem.
            pathBox.Error = false;
            // With zero candidates the dialog stays on the first page. The message names the
            // scan's BgDataDirectory rather than the typed text, since the folder given may be the
            // game folder itself.
            if (scan.Candidates.Count == 0)
            {
                sourceError.Text = "There are no player files in " + scan.BgDataDirectory + ".";
                return;
            }
            // Set only when the player page is about to be shown, so Import always receives a path
            // that produced candidates.
            scannedPath = path;
            ShowPlayerPage();
        }

        /// <summary>
        /// Lets a caller open the dialog with a path already scanned. Setting the text first fires
        /// TextChanged, which clears sourceError before Scan can write a new error into it.
        /// </summary>
        internal void ShowScan(string path)
        {
            pathBox.Text = path;
            Scan();
        }

        private void ShowPlayerPage()
        {
            // Singular wording for one candidate; otherwise the count plus a prompt to choose.
            foundLabel.Text = scan.Candidates.Count == 1
                ? "1 player found in " + scan.BgDataDirectory
                : scan.Candidates.Count + " players found in " + scan.BgDataDirectory + ". Pick yours.";
            // Rebuilds the rows on every visit, marking the row whose PlayerID matches the active
            // profile.
            candidateList.SetCandidates(scan, current.PlayerId);
            // Default to the folder's own player if there is one, otherwise one with the same ID.
            ImportCandidate selection = scan.Candidates.FirstOrDefault(c => c.PlayerId == scan.OwnerPlayerId)
                ?? scan.Candidates.FirstOrDefault(c => c.PlayerId == current.PlayerId)
                ?? scan.Candidates[0];
            // Assigning here raises SelectionChanged, which reaches OnCandidateSelected.
            candidateList.Selected = selection;
            sourcePage.Visible = false;
            playerPage.Visible = true;
            backButton.Visible = true;
            primaryButton.Text = "Import";
            primaryButton.Icon = "\uE896";
            // Runs the nickname suggestion and the summary once the page and button are switched;
            // UpdateSummary inside it decides whether Import is enabled.
            OnCandidateSelected();
        }

        private void ShowSourcePage()
        {
            playerPage.Visible = false;
            sourcePage.Visible = true;
            backButton.Visible = false;
            primaryButton.Text = "Find players";
            primaryButton.Icon = null;
            // Re-enabled because UpdateSummary may have disabled it for an invalid nickname, and
            // Find players needs no nickname. The old scan and selection are kept until the next
            // Scan.
            primaryButton.Enabled = true;
        }

        // The nickname is only a suggestion: the folder's own nickname for its player, otherwise the current one.
        private void OnCandidateSelected()
        {
            ImportCandidate candidate = candidateList.Selected;
            if (candidate == null) return;
            // Nickname.Validate returns null for an acceptable name. An owner row with a valid
            // owner nickname takes that name.
            if (candidate.PlayerId == scan.OwnerPlayerId && Nickname.Validate(scan.OwnerNickname) == null)
                nicknameBox.Text = scan.OwnerNickname;
            else if (nicknameBox.Text.Length == 0 || candidate.PlayerId == current.PlayerId)
                nicknameBox.Text = current.Nickname;
            UpdateSummary();
        }

        private void UpdateSummary()
        {
            ImportCandidate candidate = candidateList.Selected;
            // Validate returns an error message, or null when valid; the message is shown as the
            // hint.
            string nicknameError = Nickname.Validate(nicknameBox.Text);
            nicknameBox.Error = nicknameError != null;
            nicknameHint.Text = nicknameError ?? "You can change it later in the launcher";
            nicknameHint.ForeColor = nicknameError == null ? Theme.TextDim : Theme.Blend(Theme.Error, Theme.Text, 0.2f);
            // Import is possible only with a selected row and a valid nickname.
            primaryButton.Enabled = candidate != null && nicknameError == null;
            if (candidate == null)
            {
                summary.Text = "";
                return;
            }
            // Decides whether the second line announces a backup of an existing profile or names
            // the profiles directory.
            bool existing = Directory.Exists(profileStore.GetProfileDirectory(candidate.PlayerId));
            // The count is private plus public files. For example, 3 stats files and 2 public
            // files read "with 5 files".
            summary.Text = "PlayerID " + candidate.PlayerId + " becomes your active profile, with "
                + (candidate.PrivateFiles.Count + candidate.PublicFiles.Count) + " files.\n"
                + (existing
                    ? "Your existing profile for this ID is kept as a backup."
                    : "Saved in " + Theme.ShortPath(profileStore.ProfilesDirectory) + ".");
        }

        private void Import()
        {
            ImportCandidate candidate = candidateList.Selected;
            // Repeats the checks from UpdateSummary, so Import does nothing without a selection or
            // with an invalid nickname.
            if (candidate == null || Nickname.Validate(nicknameBox.Text) != null) return;
            // Recomputed at click time rather than taken from the summary, then passed to
            // ProfileImport.Import as its last argument.
            bool existing = Directory.Exists(profileStore.GetProfileDirectory(candidate.PlayerId));
            if (existing)
            {
                // Any result other than OK from the confirmation leaves the dialog open without
                // importing.
                if (MessageDialog.Show(this, "Replace your profile?",
                        "PlayerID " + candidate.PlayerId + " already has a profile on this PC. The imported one replaces it; the current one "
                        + "is moved to " + Theme.ShortPath(Path.Combine(profileStore.Root, "backups")) + ".",
                        MessageKind.Question, "Replace", "Cancel") != DialogResult.OK)
                    return;
            }
            try
            {
                ImportReport report = ProfileImport.Import(profileStore, candidate, nicknameBox.Text,
                    scannedPath, existing);
                ImportedFileCount = report.Files.Count;
                // Read back from the store instead of being built here, so it is whatever the
                // store now loads as current.
                ImportedProfile = profileStore.LoadCurrent();
            }
            catch (Exception ex) when (ex is ProfileImportException || ex is ProfileStoreException)
            {
                MessageDialog.Show(this, "Import failed", ex.Message + "\n\nNothing was changed.", MessageKind.Error, "OK", null);
                return;
            }
            // Set only after a successful import, so a caller that sees OK can rely on
            // ImportedProfile and ImportedFileCount.
            DialogResult = DialogResult.OK;
        }

        // One line each, with a green check mark.
        private sealed class InfoList : ThemedControl
        {
            /// <summary>
            /// Defaults to an empty array, so a list with no lines paints nothing.
            /// </summary>
            public string[] Lines { get; set; } = new string[0];

            public InfoList()
            {
                BackColor = Theme.Background;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics graphics = e.Graphics;
                graphics.Clear(BackColor);
                Font icon = Theme.IconFont(9f);
                Font font = Theme.Font(9f, FontStyle.Regular);
                // Each row is Dpi(26) high. The check column is Dpi(20) wide, and the text starts
                // at Dpi(24), ending in an ellipsis if it doesn't fit.
                int lineHeight = (int)Dpi(26f);
                for (int i = 0; i < Lines.Length; i++)
                {
                    int y = i * lineHeight;
                    // If there is no icon font, the check glyph is skipped, but the text keeps its
                    // left indent.
                    if (icon != null)
                        TextRenderer.DrawText(graphics, "\uE73E", icon, new Rectangle(0, y, (int)Dpi(20f), lineHeight), Theme.Success,
                            TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                    TextRenderer.DrawText(graphics, Lines[i], font,
                        new Rectangle((int)Dpi(24f), y, Width - (int)Dpi(24f), lineHeight), Theme.TextMuted,
                        TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                }
            }
        }

        // The player folders in the scanned bgData: one row per PlayerID, selectable as a whole.
        private sealed class CandidateList : Panel
        {
            /// <summary>
            /// Compared by reference with each row's Candidate, not by PlayerID.
            /// </summary>
            private ImportCandidate selected;
            private readonly List<CandidateRow> rows = new List<CandidateRow>();

            public CandidateList()
            {
                AutoScroll = true;
                BackColor = Theme.Background;
            }

            public event EventHandler SelectionChanged;

            public ImportCandidate Selected
            {
                get { return selected; }
                set
                {
                    selected = value;
                    foreach (CandidateRow row in rows)
                    {
                        // Only the row holding the same candidate object is marked; a value found
                        // in no row leaves every row unmarked.
                        row.Selected = ReferenceEquals(row.Candidate, value);
                        if (row.Selected) ScrollControlIntoView(row);
                    }
                    // Raised on every assignment, even when the value is unchanged.
                    if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
                }
            }

            public void SetCandidates(ImportScan scan, int currentPlayerId)
            {
                SuspendLayout();
                // Old rows are removed and disposed before new ones are built, so repeated scans
                // don't pile up controls.
                foreach (CandidateRow row in rows)
                {
                    Controls.Remove(row);
                    row.Dispose();
                }
                rows.Clear();
                float scale = Theme.ScaleFactor;
                int rowHeight = (int)(52f * scale);
                int rowGap = (int)(6f * scale);
                // Rows are narrowed for a scrollbar when their total height exceeds the client
                // height. At scale 1 each row takes 58 pixels, so 3 rows need 174, which fits in
                // 176, while 4 need 232 and lose the scrollbar width plus 4.
                int width = ClientSize.Width - (scan.Candidates.Count * (rowHeight + rowGap) > ClientSize.Height
                    ? SystemInformation.VerticalScrollBarWidth + (int)(4f * scale) : 0);
                for (int i = 0; i < scan.Candidates.Count; i++)
                {
                    ImportCandidate candidate = scan.Candidates[i];
                    // Only the owner's row gets the owner nickname. Null means no owner badge; an
                    // empty string shows the badge without a name.
                    CandidateRow row = new CandidateRow(candidate,
                        candidate.PlayerId == scan.OwnerPlayerId ? scan.OwnerNickname : null,
                        candidate.PlayerId == currentPlayerId)
                    {
                        Bounds = new Rectangle(0, i * (rowHeight + rowGap), width, rowHeight)
                    };
                    // Clicking a row selects its candidate through Selected, which repaints the
                    // rows and raises SelectionChanged.
                    row.Click += (sender, e) => Selected = ((CandidateRow)sender).Candidate;
                    rows.Add(row);
                    Controls.Add(row);
                }
                ResumeLayout();
            }
        }

        private sealed class CandidateRow : ThemedControl
        {
            /// <summary>
            /// Null for every row except the one whose PlayerID is the scan's owner.
            /// </summary>
            private readonly string ownerNickname;
            private readonly bool isCurrent;
            private bool selected;
            private bool hovered;

            public CandidateRow(ImportCandidate candidate, string ownerNickname, bool isCurrent)
            {
                Candidate = candidate;
                this.ownerNickname = ownerNickname;
                this.isCurrent = isCurrent;
                BackColor = Theme.Background;
                Cursor = Cursors.Hand;
            }

            public ImportCandidate Candidate { get; private set; }

            public bool Selected
            {
                get { return selected; }
                // A repaint is requested on every change so the fill, border and radio dot follow
                // the state.
                set { selected = value; Invalidate(); }
            }

            protected override void OnMouseEnter(EventArgs e)
            {
                base.OnMouseEnter(e);
                hovered = true;
                Invalidate();
            }

            protected override void OnMouseLeave(EventArgs e)
            {
                base.OnMouseLeave(e);
                hovered = false;
                Invalidate();
            }

            /// <summary>
            /// The outline is inset by half a pixel so the pen stays inside the control. The fill
            /// follows a priority order: selected, then hovered, then plain.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics graphics = e.Graphics;
                PaintParentBackground(graphics);
                PrepareGraphics(graphics);
                using (GraphicsPath path = Theme.RoundedRectangle(new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f), Dpi(8f)))
                {
                    using (SolidBrush fill = new SolidBrush(selected
                        ? Theme.Blend(Theme.Surface, Theme.Accent, 0.12f)
                        : hovered ? Theme.SurfaceRaised : Theme.Surface))
                        graphics.FillPath(fill, path);
                    using (Pen pen = new Pen(selected ? Theme.Accent : Theme.Border, selected ? 1.5f : 1f))
                        graphics.DrawPath(pen, path);
                }

                // A radio circle Dpi(16) across, vertically centred; when selected, a dot inset by
                // Dpi(4) on every side fills its middle.
                float radio = Dpi(16f);
                RectangleF circle = new RectangleF(Dpi(16f), (Height - radio) / 2f, radio, radio);
                using (Pen pen = new Pen(selected ? Theme.Accent : Theme.BorderStrong, Dpi(1.5f)))
                    graphics.DrawEllipse(pen, circle);
                if (selected)
                    using (SolidBrush dot = new SolidBrush(Theme.Accent))
                        graphics.FillEllipse(dot, RectangleF.Inflate(circle, -Dpi(4f), -Dpi(4f)));

                // The text column starts past the radio circle, which spans Dpi(16) to Dpi(32).
                int left = (int)Dpi(46f);
                Font idFont = Theme.MonoFont(12.5f, FontStyle.Regular);
                Size idSize = TextRenderer.MeasureText(graphics, Candidate.PlayerId.ToString(), idFont, Size.Empty,
                    TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
                int idTop = (int)Dpi(7f);
                TextRenderer.DrawText(graphics, Candidate.PlayerId.ToString(), idFont, new Point(left, idTop), Theme.Text,
                    TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);

                // Badges are chained from the right edge of the ID. DrawBadge returns where the
                // next one may start, so the owner and current badges sit side by side when both
                // apply.
                int badgeLeft = left + idSize.Width + (int)Dpi(12f);
                if (ownerNickname != null)
                    badgeLeft = DrawBadge(graphics, "This folder's player" + (ownerNickname.Length > 0 ? " · " + ownerNickname : ""),
                        Theme.AccentText, badgeLeft, idTop + (int)Dpi(1f));
                if (isCurrent)
                    DrawBadge(graphics, "Your current PlayerID", Theme.Neutral, badgeLeft, idTop + (int)Dpi(1f));

                // The wording matches the count, such as "1 stats file" or "3 stats files",
                // followed by whether any public files exist.
                string files = Candidate.PrivateFiles.Count + (Candidate.PrivateFiles.Count == 1 ? " stats file" : " stats files")
                    + "  ·  " + (Candidate.PublicFiles.Count > 0 ? "public profile" : "no public profile");
                TextRenderer.DrawText(graphics, files, Theme.Font(8.75f, FontStyle.Regular),
                    new Point(left, idTop + idSize.Height + (int)Dpi(2f)), Theme.TextMuted,
                    TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
            }

            // Returns the x where the next badge may start.
            private int DrawBadge(Graphics g, string text, Color color, int x, int y)
            {
                Font font = Theme.SemiboldFont(7.75f);
                // The badge is the measured text plus Dpi(14) horizontally and Dpi(6) vertically.
                // At a scale of 1, text 100 pixels wide at x 200 gives a rectangle from 200 to 314
                // and returns 322.
                Size size = TextRenderer.MeasureText(g, text, font, Size.Empty, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
                RectangleF rect = new RectangleF(x, y, size.Width + Dpi(14f), size.Height + Dpi(6f));
                using (GraphicsPath path = Theme.RoundedRectangle(rect, Dpi(4f)))
                {
                    using (SolidBrush fill = new SolidBrush(Theme.Blend(Theme.Surface, color, 0.18f)))
                        g.FillPath(fill, path);
                    using (Pen pen = new Pen(Theme.WithAlpha(color, 150), 1f))
                        g.DrawPath(pen, path);
                }
                TextRenderer.DrawText(g, text, font, Rectangle.Round(rect), Theme.Blend(color, Theme.Text, 0.35f),
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                return (int)(rect.Right + Dpi(8f));
            }
        }
    }
}
