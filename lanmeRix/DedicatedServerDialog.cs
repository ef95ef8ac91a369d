/*
 * Builds a fixed-layout form that is filled from a DedicatedServerSettings object and lets the
 * user pick a name, a game mode, maps, player count, port, password and toggles. Vertical
 * positions of the lower sections come from how many modes and installed maps there are. Clicks
 * that change the mode, the maps or the own-config switch call UpdateState, which makes sure a
 * mode chip is checked, enables or disables controls, and refreshes the hints and the start
 * button. Start and CopyConfig both call Apply first, which parses and clamps the inputs and
 * writes them back into the same settings object. After the dialog closes, the caller reads the
 * result from that object and from StartHostmode.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using lanmeRix.Core;
using lanmeRix.Ui;

namespace lanmeRix
{
    // Set up a dedicated server.
    sealed class DedicatedServerDialog : ThemedForm
    {
        /// <summary>
        /// Client width handed to EndLayout, and the width of the button bar at the bottom.
        /// </summary>
        const int Width96 = 860;
        const int Inset = 24;
        /// <summary>
        /// The left column ends at Inset + 380 = 404. The right column starts here, and its
        /// 406-pixel content ends at 836, which is 860 - 24.
        /// </summary>
        const int RightColumn = 430;

        /// <summary>
        /// The caller's object supplies the initial values, and Apply overwrites its fields in
        /// place.
        /// </summary>
        readonly DedicatedServerSettings settings;
        readonly string gameDirectory;
        readonly List<MapInfo> installedMaps;

        readonly InputBox nameBox;
        readonly List<ChipButton> modeChips = new List<ChipButton>();
        readonly InputBox maxPlayersBox;
        readonly InputBox portBox;
        readonly InputBox passwordBox;
        readonly List<ChipButton> mapChips = new List<ChipButton>();
        readonly ToggleSwitch shuffleToggle;
        readonly ToggleSwitch hostmodeToggle;
        readonly bool offerHostmode;
        readonly ToggleSwitch ownConfigToggle;
        readonly Label ownConfigInfo;
        readonly Label mapsHint;
        readonly NeonButton startButton;
        /// <summary>
        /// Controls disabled while "own server.cfg" is on. The port box, the hostmode toggle and
        /// the start and cancel buttons are not added, so they stay enabled.
        /// </summary>
        readonly List<Control> generatedSettings = new List<Control>();

        public DedicatedServerDialog(DedicatedServerSettings settings, string gameDirectory,
                                     bool offerHostmode, bool suggestHostmode)
        {
            this.settings = settings;
            this.gameDirectory = gameDirectory;
            this.offerHostmode = offerHostmode;
            // Read once here. The map chips, the map grid height and everything placed below it
            // depend on this count.
            installedMaps = ServerCatalog.InstalledMaps(gameDirectory);
            Text = "Dedicated server";
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;

            // All controls are added between BeginLayout and EndLayout, which receives the final
            // width and height.
            BeginLayout();
            Controls.Add(CreateLabel("Dedicated server", Theme.SemiboldFont(14f), Theme.Text,
                new Rectangle(Inset, 20, 500, 30)));
            Label intro = CreateLabel(
                "Runs iw5mp_server.exe as a server on this PC. It logs in to the LAN service and appears " +
                "in the server list of Multiplayer.", Theme.Font(9f), Theme.TextMuted,
                new Rectangle(Inset, 52, 812, 20));
            Controls.Add(intro);

            // --- left column: the server itself ---
            Controls.Add(Caption("Server name", Inset, 88, 380));
            nameBox = new InputBox { Bounds = new Rectangle(Inset, 106, 380, 34),
                                     BackColor = Theme.Background, MaxLength = 64, Text = settings.Hostname };
            Controls.Add(nameBox);
            generatedSettings.Add(nameBox);

            Controls.Add(Caption("Game mode", Inset, 152, 380));
            const int chipGap = 7;
            // Three chips share 380 pixels with two 7-pixel gaps: (380 - 14) / 3 = 122 by integer
            // division.
            int chipWidth = (380 - chipGap * 2) / 3;
            for (int i = 0; i < ServerCatalog.Modes.Count; i++)
            {
                GameModeInfo mode = ServerCatalog.Modes[i];
                // Fills a grid three chips wide, row by row, with 38 pixels per row: the fifth
                // mode (i = 4) lands in column 1, row 1.
                int column = i % 3;
                int row = i / 3;
                ChipButton chip = new ChipButton
                {
                    Text = mode.Name,
                    Value = mode,
                    BackColor = Theme.Background,
                    Bounds = new Rectangle(Inset + column * (chipWidth + chipGap), 170 + row * 38, chipWidth, 32),
                    Checked = mode.Code == settings.Mode
                };
                // The sender's own Value is passed on, so SelectMode can match the chip by
                // reference.
                chip.Click += (sender, e) => SelectMode((GameModeInfo)((ChipButton)sender).Value);
                modeChips.Add(chip);
                Controls.Add(chip);
                generatedSettings.Add(chip);
            }

            // Mode rows are rounded up, so a partly filled last row still takes space. With 14
            // modes, (14 + 2) / 3 = 5 rows, so rowsTop = 170 + 5 * 38 + 8 = 368.
            int rowsTop = 170 + (ServerCatalog.Modes.Count + 2) / 3 * 38 + 8;
            Controls.Add(Caption("Max players", Inset, rowsTop, 96));
            maxPlayersBox = new InputBox { Bounds = new Rectangle(Inset, rowsTop + 18, 84, 34),
                                           BackColor = Theme.Background, Monospace = true, MaxLength = 2,
                                           Text = settings.MaxPlayers.ToString(CultureInfo.InvariantCulture) };
            Controls.Add(maxPlayersBox);
            generatedSettings.Add(maxPlayersBox);

            Controls.Add(Caption("Port", 124, rowsTop, 96));
            portBox = new InputBox { Bounds = new Rectangle(124, rowsTop + 18, 96, 34),
                                     BackColor = Theme.Background, Monospace = true, MaxLength = 5,
                                     Text = settings.Port.ToString(CultureInfo.InvariantCulture) };
            Controls.Add(portBox);

            Controls.Add(Caption("Password (optional)", 236, rowsTop, 168));
            passwordBox = new InputBox { Bounds = new Rectangle(236, rowsTop + 18, 168, 34),
                                         BackColor = Theme.Background, MaxLength = 32, Text = settings.Password ?? "" };
            Controls.Add(passwordBox);
            generatedSettings.Add(passwordBox);

            // --- right column: maps and rotation ---
            Controls.Add(Caption("Maps", RightColumn, 88, 260));
            NeonButton all = new NeonButton { Text = "All", Style = NeonButtonStyle.Ghost,
                BackColor = Theme.Background, Bounds = new Rectangle(700, 82, 64, 26) };
            all.Click += (sender, e) => SetAllMaps(true);
            Controls.Add(all);
            generatedSettings.Add(all);
            NeonButton none = new NeonButton { Text = "None", Style = NeonButtonStyle.Ghost,
                BackColor = Theme.Background, Bounds = new Rectangle(770, 82, 66, 26) };
            none.Click += (sender, e) => SetAllMaps(false);
            Controls.Add(none);
            generatedSettings.Add(none);

            const int mapColumns = 3;
            int mapGap = 8;
            // (406 - 16) / 3 = 130 pixels per map chip.
            int mapWidth = (406 - mapGap * (mapColumns - 1)) / mapColumns;
            ToolTip tips = new ToolTip();
            for (int i = 0; i < installedMaps.Count; i++)
            {
                MapInfo map = installedMaps[i];
                int column = i % mapColumns;
                int row = i / mapColumns;
                ChipButton chip = new ChipButton
                {
                    Text = map.Name,
                    Value = map,
                    BackColor = Theme.Background,
                    Bounds = new Rectangle(RightColumn + column * (mapWidth + mapGap), 112 + row * 36,
                                           mapWidth, 30),
                    Checked = settings.Maps.Contains(map.Code)
                };
                // Unlike mode chips, map chips toggle independently. Any number, including none,
                // may be checked.
                chip.Click += (sender, e) =>
                {
                    ChipButton clicked = (ChipButton)sender;
                    clicked.Checked = !clicked.Checked;
                    UpdateState();
                };
                // The tooltip always shows the map code and adds the DLC note only for DLC maps.
                tips.SetToolTip(chip, map.Code + (map.IsDlc ? "  ·  DLC map: every player needs it" : ""));
                mapChips.Add(chip);
                Controls.Add(chip);
                generatedSettings.Add(chip);
            }
            // Ceiling division: 16 maps gives (16 + 2) / 3 = 6 rows, so mapBottom = 112 + 6 * 36 +
            // 4 = 332. With no maps, mapBottom is 116.
            int mapRows = (installedMaps.Count + mapColumns - 1) / mapColumns;
            int mapBottom = 112 + mapRows * 36 + 4;
            mapsHint = CreateLabel("", Theme.Font(8.25f), Theme.TextDim,
                new Rectangle(RightColumn, mapBottom, 406, 18));
            Controls.Add(mapsHint);

            shuffleToggle = new ToggleSwitch { Bounds = new Rectangle(RightColumn, mapBottom + 26, 44, 24),
                                               BackColor = Theme.Background, Checked = settings.Shuffle,
                                               AccessibleName = "Shuffle maps" };
            // The handler flips the switch itself. It skips UpdateState because nothing else
            // depends on shuffle.
            shuffleToggle.Click += (sender, e) => shuffleToggle.Checked = !shuffleToggle.Checked;
            Controls.Add(shuffleToggle);
            Controls.Add(CreateLabel("Shuffle the map order", Theme.Font(9.5f), Theme.Text,
                new Rectangle(RightColumn + 54, mapBottom + 28, 300, 20)));
            generatedSettings.Add(shuffleToggle);

            hostmodeToggle = new ToggleSwitch { Bounds = new Rectangle(RightColumn, mapBottom + 62, 44, 24),
                                                BackColor = Theme.Background, Checked = offerHostmode && suggestHostmode,
                                                Visible = offerHostmode, AccessibleName = "Also run Hostmode" };
            hostmodeToggle.Click += (sender, e) => hostmodeToggle.Checked = !hostmodeToggle.Checked;
            Controls.Add(hostmodeToggle);
            Label hostmodeLabel = CreateLabel("Also run Hostmode (the LAN service) on this PC",
                Theme.Font(9.5f), Theme.Text, new Rectangle(RightColumn + 54, mapBottom + 64, 360, 20));
            hostmodeLabel.Visible = offerHostmode;
            Controls.Add(hostmodeLabel);

            // --- own server.cfg ---
            int belowLeft = rowsTop + 70;
            int belowRight = mapBottom + 100;
            // The lower section starts below whichever column is taller. For rowsTop 368 and
            // mapBottom 332 this gives max(438, 432) = 438.
            int belowTop = System.Math.Max(belowLeft, belowRight);
            Controls.Add(CreateSeparator(new Rectangle(Inset, belowTop, 812, 1)));
            ownConfigToggle = new ToggleSwitch { Bounds = new Rectangle(Inset, belowTop + 16, 44, 24),
                                                 BackColor = Theme.Background, Checked = settings.OwnConfig,
                                                 AccessibleName = "Use my own server.cfg" };
            // Calls UpdateState because this switch decides which controls are enabled, what the
            // info label says and whether Start is allowed.
            ownConfigToggle.Click += (sender, e) => { ownConfigToggle.Checked = !ownConfigToggle.Checked; UpdateState(); };
            Controls.Add(ownConfigToggle);
            Controls.Add(CreateLabel("Use my own server.cfg instead (main\\server.cfg in the game folder)",
                Theme.Font(9.5f), Theme.Text, new Rectangle(78, belowTop + 18, 600, 20)));
            ownConfigInfo = CreateLabel("", Theme.Font(8.5f), Theme.TextMuted,
                new Rectangle(78, belowTop + 42, 758, 52));
            // The info label can hold several problem messages in its 52-pixel height, so they are
            // not cut off with an ellipsis.
            ownConfigInfo.AutoEllipsis = false;
            Controls.Add(ownConfigInfo);

            // --- buttons ---
            Panel bar = new Panel { Bounds = new Rectangle(0, belowTop + 104, Width96, 64), BackColor = Theme.Surface };
            Controls.Add(bar);
            NeonButton copyButton = new NeonButton { Text = "Copy as server.cfg", Icon = "\uE8C8", Style = NeonButtonStyle.Ghost,
                                                     BackColor = Theme.Surface, Bounds = new Rectangle(16, 14, 180, 36) };
            copyButton.Click += (sender, e) => CopyConfig();
            bar.Controls.Add(copyButton);
            generatedSettings.Add(copyButton);
            tips.SetToolTip(copyButton, "The same settings as a server.cfg, to edit by hand");
            startButton = new NeonButton { Text = "Start server", Icon = "\uE968", Style = NeonButtonStyle.Primary,
                                           BackColor = Theme.Surface, Bounds = new Rectangle(686, 14, 150, 36) };
            startButton.Click += (sender, e) => Start();
            bar.Controls.Add(startButton);
            NeonButton cancelButton = new NeonButton { Text = "Cancel", DialogResult = DialogResult.Cancel,
                                                       BackColor = Theme.Surface,
                                                       Bounds = new Rectangle(startButton.Left - 12 - 100, 14, 100, 36) };
            bar.Controls.Add(cancelButton);
            // Enter runs Start. Escape or Cancel closes with DialogResult.Cancel without calling
            // Apply, so the settings object keeps the values it held when the dialog opened.
            AcceptButton = startButton;
            CancelButton = cancelButton;
            ActiveControl = startButton;
            EndLayout(Width96, bar.Bottom);
            // Runs once before the form is shown so a mode is checked and the hint and info texts
            // are filled.
            UpdateState();
        }

        // True when the dialog's "also run Hostmode" switch is on (and it was offered).
        public bool StartHostmode {
            // Stays false when hostmode was not offered, whatever the hidden switch holds.
            get { return offerHostmode && hostmodeToggle.Checked; }
        }

        Label Caption(string text, int x, int y, int width)
        {
            return CreateLabel(text, Theme.Font(8.5f), Theme.TextMuted, new Rectangle(x, y, width, 18));
        }

        GameModeInfo SelectedMode {
            // First throws if no chip is checked, so this relies on UpdateState having checked one
            // beforehand.
            get { return (GameModeInfo)modeChips.First(c => c.Checked).Value; }
        }

        void SelectMode(GameModeInfo mode)
        {
            foreach (ChipButton chip in modeChips)
                chip.Checked = ReferenceEquals(chip.Value, mode);
            UpdateState();
        }

        void SetAllMaps(bool selected)
        {
            foreach (ChipButton chip in mapChips)
                chip.Checked = selected;
            UpdateState();
        }

        // Enabled controls, hints and the start button follow the toggle and the choices.
        void UpdateState()
        {
            // If settings.Mode matched no mode code, the first mode becomes the default here.
            if (!modeChips.Any(c => c.Checked))
                modeChips[0].Checked = true;
            bool own = ownConfigToggle.Checked;
            foreach (Control control in generatedSettings)
                control.Enabled = !own;

            int chosen = mapChips.Count(c => c.Checked);
            int dlc = mapChips.Count(c => c.Checked && ((MapInfo)c.Value).IsDlc);
            // For 0 chosen maps the hint says all installed maps are used. For 3 maps of which 1
            // is DLC it reads "3 maps  ·  1 DLC: every player needs them".
            mapsHint.Text = chosen == 0 ? "No map chosen: all installed maps are used."
                : chosen + (chosen == 1 ? " map" : " maps")
                  + (dlc > 0 ? "  ·  " + dlc + " DLC: every player needs them" : "");

            if (own)
            {
                // The check runs again on every UpdateState while the switch is on. Problems are
                // shown as a warning, but Start is only blocked when the file does not exist.
                OwnConfigCheck check = OwnConfigCheck.Run(gameDirectory);
                ownConfigInfo.ForeColor = check.Problems.Count > 0 ? Theme.Warning : Theme.TextMuted;
                ownConfigInfo.Text = check.Problems.Count > 0 ? string.Join("  ", check.Problems)
                    : "server.cfg looks fine. The launcher adds the network (net_ip) and the port.";
                startButton.Enabled = check.Exists;
            }
            else
            {
                ownConfigInfo.ForeColor = Theme.TextDim;
                // The recipe file name depends on the selected mode, so this text changes when
                // another mode is picked.
                ownConfigInfo.Text = "The launcher writes main\\jaldevio_server.cfg, admin\\jaldevio.dspl and admin\\"
                    + DedicatedServerConfig.RecipeName(SelectedMode.Code) + ".dsr into the game folder."
                    + " \"Copy as server.cfg\" gives a starting point for your own.";
                startButton.Enabled = true;
            }
        }

        // Writes the chosen values into the settings object.
        void Apply()
        {
            settings.Hostname = nameBox.Text.Trim();
            settings.Mode = SelectedMode.Code;
            settings.Maps = mapChips.Where(c => c.Checked).Select(c => ((MapInfo)c.Value).Code).ToList();
            settings.Shuffle = shuffleToggle.Checked;
            int maxPlayers;
            // Clamped to 2..18, and unparsable text gives 12. For example "40" becomes 18 and "1"
            // becomes 2.
            settings.MaxPlayers = int.TryParse(maxPlayersBox.Text.Trim(), out maxPlayers)
                ? System.Math.Max(2, System.Math.Min(18, maxPlayers)) : 12;
            int port;
            // Only 1025 to 65535 is accepted. Anything else, such as "80" or an empty box, becomes
            // 27016.
            settings.Port = int.TryParse(portBox.Text.Trim(), out port) && port > 1024 && port < 65536 ? port : 27016;
            // Unlike the hostname, the password is stored untrimmed, exactly as typed.
            settings.Password = passwordBox.Text;
            settings.OwnConfig = ownConfigToggle.Checked;
        }

        void Start()
        {
            Apply();
            // Setting DialogResult on a modal form closes it and returns OK to the caller.
            DialogResult = DialogResult.OK;
        }

        // "Copy as server.cfg": the settings as a server.cfg, on the clipboard.
        void CopyConfig()
        {
            // Writes into the settings object, so after a copy it holds the current values even if
            // the dialog is then cancelled.
            Apply();
            string text = DedicatedServerConfig.ConfigFile(settings);
            try
            {
                // Clipboard.SetText throws ExternalException when the clipboard cannot be opened,
                // which the catch below reports as busy.
                Clipboard.SetText(text);
                MessageDialog.Show(this, "Copied", "The settings are on the clipboard as a server.cfg. Save them"
                    + " as main\\server.cfg in the game folder and switch on \"Use my own server.cfg\" to start"
                    + " the server with them. The map rotation it names (sv_mapRotation) must be in the admin"
                    + " folder.", MessageKind.Success, "OK");
            }
            catch (System.Runtime.InteropServices.ExternalException)
            {
                MessageDialog.Show(this, "Not copied", "The clipboard is busy, try again.",
                    MessageKind.Warning, "OK");
            }
        }
    }
}
