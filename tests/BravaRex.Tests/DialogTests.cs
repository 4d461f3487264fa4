using Xunit;

namespace BravaRex.Tests
{
    [Collection("Dialogs")]
    public class DialogTests
    {
        // The message and input boxes are 400x200: the buttons sit on their bottom row.
        private const int Button1X = 150, Button2X = 250, Button3X = 350, ButtonY = 176;

        [Fact]
        public void MessageBoxReturnsTheClickedButton()
        {
            var result = User.Answer(() => new ClassMessageBox().Show("Question one", "Go on?", "YesNo", "Question"),
                () => User.Click("Question one", Button3X, ButtonY));
            Assert.False(result.IsError);
            Assert.Equal("No", result.Value);
        }

        [Fact]
        public void CountdownPicksTheAcceptButtonOfEachSet()
        {
            foreach (var (buttons, accept) in new[] { ("OK", "OK"), ("OKCancel", "OK"), ("YesNo", "Yes"), ("YesNoCancel", "Yes") })
            {
                var result = User.Answer(() => new ClassMessageBox { WaitTime = 1 }.Show("Countdown", "Closing", buttons, "Warning"), () => { });
                Assert.Equal(accept, result.Value);
            }
        }

        [Fact]
        public void InputBoxReturnsTypedTextOrCancel()
        {
            var typed = User.Answer(() => new ClassInputBox().Show("Name", "Your name:", "Alice"), () =>
            {
                User.Click("Name", 218, 136);
                User.Xdotool("key ctrl+a");
                User.Xdotool("type Bob");
                User.Click("Name", Button2X, ButtonY);
            });
            Assert.Equal("Bob", typed.Value);
            Assert.False(typed.IsCancel);

            var cancelled = User.Answer(() => new ClassInputBox().Show("Name", "Your name:", "Alice"), () => User.Click("Name", Button3X, ButtonY));
            Assert.True(cancelled.IsCancel);
            Assert.Equal("", cancelled.Value);
        }

        [Fact]
        public void FilePickersReturnTheChosenPathOrCancel()
        {
            string folder = Directory.CreateTempSubdirectory("picker").FullName;
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");

            var open = User.Answer(() => new ClassOpenFileDialog { DefaultExt = "txt" }.Show("Open it", "Text files|*.txt|All files|*.*", folder),
                () => User.PickPath("Open it", Path.Combine(folder, "a.txt")));
            Assert.Equal(Path.Combine(folder, "a.txt"), open.Value);

            var save = User.Answer(() => new ClassSaveFileDialog { DefaultExt = "txt" }.Show("Save it", "Text files|*.txt", folder, "report"),
                () => User.PickPath("Save it", Path.Combine(folder, "report")));
            Assert.Equal(Path.Combine(folder, "report.txt"), save.Value);

            var chosen = User.Answer(() => new ClassFolderBrowserDialog().Show("Pick folder", Path.GetTempPath()), () => User.PickPath("Pick folder", folder, folder: true));
            Assert.Equal(folder + "/", chosen.Value);

            var cancel = User.Answer(() => new ClassFolderBrowserDialog().Show("Folder", folder), () => User.Escape("Folder"));
            Assert.Equal("", cancel.Value);
            Assert.True(cancel.IsCancel);
        }
    }
}
