using RallaVex;
using Xunit;

namespace RallaVex.Tests
{
    public class StartTests
    {
        [Fact]
        public void FreshProfileStartsAtMainScreen()
        {
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\RallaVex", false);
            Program.cWork = new ClassWork();
            Program.cWork.Initialize();

            Assert.False(Program.cWork.IsAlreadyInstall);
            Assert.Equal(ClassWork.StateEnum.MainScreen, Program.cWork.CurrentState);
            using (var form = Program.cWork.GetCurrentForm())
                Assert.IsType<FormMainScreen>(form);
        }
    }
}
