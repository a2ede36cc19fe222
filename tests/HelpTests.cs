/*
 * Opens the main window, clicks each help-menu entry and checks its title and text, looked up
 * under keys built from the entry's Tag. These must appear on the item, in the right panel and in
 * the help label, with the help form shown and the station form hidden.
 */
using System.Windows.Forms;
using LorroTo;
using Xunit;

namespace Tests
{
    [Collection("net")]
    public class HelpTests
    {
        [Fact]
        public void EachTopicOfTheHelpMenuShowsItsTitleAndText()
        {
            using (Window w = new Window(Window.Config()))
            {
                w.Tree.SelectedNode = w.Node("Camera");
                ToolStripMenuItem aide = (ToolStripMenuItem)w.Find<MenuStrip>("IhmMenu").Items["IhmMenuAide"];
                Assert.NotEmpty(aide.DropDownItems);
                foreach (ToolStripItem topic in aide.DropDownItems)
                {
                    topic.PerformClick();
                    string title = w.Text("Menu.Help.Aide." + topic.Tag), text = w.Text("Help.Aide." + topic.Tag);
                    // The entry's Name is the failure message, so an empty string points at its
                    // menu item.
                    Assert.False(string.IsNullOrEmpty(title) || string.IsNullOrEmpty(text), topic.Name);
                    Assert.Equal(title, topic.Text);
                    Assert.Equal(title, w.Find<Label>("IhmRightPanelTitle").Text);
                    Assert.Equal(text, w.Find<Label>("IhmHelp").Text);
                    Assert.True(w.Find<HelpForm>("HelpForm").Visible);
                    Assert.False(w.Find<StationForm>("StationForm").Visible);
                }
            }
        }
    }
}
