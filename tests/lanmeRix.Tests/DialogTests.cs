/*
 * Tests that drive two WinForms dialogs through their own controls: Find walks the control tree
 * for a control of a given type and caption, and Click presses a button found that way. Each test
 * builds a throwaway folder, shows the dialog without a modal loop, performs the clicks a user
 * would, and then checks what reached DedicatedServerSettings or the ProfileStore.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using lanmeRix.Core;
using lanmeRix.Ui;
using Xunit;

namespace lanmeRix.Tests
{
    /// <summary>The launcher's dialogs, shown under Xvfb and driven through their own controls.</summary>
    [Collection("WinForms")]
    public class DialogTests
    {
        /// <summary>
        /// Depth-first search: each child is checked before its own children are searched, and the
        /// first match wins. Text must match exactly, so a changed caption makes this return null.
        /// </summary>
        private static T Find<T>(Control parent, string text) where T : Control
        {
            foreach (Control control in parent.Controls)
            {
                if (control is T && control.Text == text)
                    return (T)control;
                T found = Find<T>(control, text);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// The assertion makes a missing or renamed button fail with a clear message instead of a
        /// NullReferenceException on the next line.
        /// </summary>
        private static void Click(Control parent, string text)
        {
            Button button = Find<Button>(parent, text);
            Assert.NotNull(button);
            button.PerformClick();
        }

        [Fact]
        public void TheServerDialogPutsTheChoicesIntoTheSettings()
        {
            using (var folder = new TestFolder())
            {
                // Empty .ff files under zone/english and zone/dlc are enough for the dialog to
                // treat those maps as installed in folder.Path.
                folder.File("zone/english/mp_paris.ff", "");
                folder.File("zone/english/mp_dome.ff", "");
                folder.File("zone/dlc/mp_park.ff", "");
                var settings = new DedicatedServerSettings();
                using (var dialog = new DedicatedServerDialog(settings, folder.Path, false, false))
                {
                    dialog.Show();
                    Click(dialog, "Domination");
                    Click(dialog, "Liberation");
                    Click(dialog, "Dome");
                    // The input box is found by its current text, "12". Although 25 is typed, the
                    // test expects MaxPlayers to be 18 after the dialog closes.
                    Find<InputBox>(dialog, "12").Text = "25";
                    Click(dialog, "Start server");

                    Assert.Equal(DialogResult.OK, dialog.DialogResult);
                    Assert.Equal("dom", settings.Mode);
                    Assert.Equal(new[] { "mp_dome", "mp_park" }, settings.Maps);
                    Assert.Equal(18, settings.MaxPlayers);
                    // The port is never set by this test, so 27016 is the value the settings hold
                    // after the dialog.
                    Assert.Equal(27016, settings.Port);
                }
            }
        }

        [Fact]
        public void TheImportDialogImportsTheChosenPlayer()
        {
            using (var folder = new TestFolder())
            {
                // The old install holds one bgset.ini, one private stats file under the hex folder
                // and one public file, which are the two files ImportedFileCount reports.
                folder.File("old/bgset.ini", "GameID=2012345678\r\nNickname=OldAlice");
                folder.File("old/bgData/Profiles/0110000177F1F54E/stats_0110000177F1F54E", "stats");
                folder.File("old/bgData/Public/2012345678_1", "card");
                var store = new ProfileStore(Path.Combine(folder.Path, "store"));
                PlayerProfile current = store.SwitchTo(2000000001, "Current");
                using (var dialog = new ImportProfileDialog(store, current))
                {
                    dialog.Show();
                    // ShowScan is given the old install folder after Show, so the scan result
                    // fills an already visible dialog.
                    dialog.ShowScan(Path.Combine(folder.Path, "old"));
                    Click(dialog, "Import");

                    Assert.Equal(DialogResult.OK, dialog.DialogResult);
                    Assert.Equal(2, dialog.ImportedFileCount);
                    // The store's current profile moves from 2000000001 to the imported ID, and it
                    // takes the nickname from bgset.ini because the dialog passes no other name.
                    Assert.Equal(2012345678, store.LoadCurrent().PlayerId);
                    Assert.Equal("OldAlice", store.LoadCurrent().Nickname);
                }
            }
        }
    }
}
