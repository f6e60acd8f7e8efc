using System;
using PelroLor.Utils;
using PelroLor.ViewModels;
using Xunit;

namespace PelroLor.Tests
{
    /// <summary>
    /// Start and account jobs that run without WPF. LoginViewModel (remembered log-ins, registration checks) and
    /// UserVersionViewModel.SetVersion reach FunctionHelp, whose type does not load here, so only the version
    /// numbering that UserVersion offers is covered.
    /// </summary>
    public class StartTests
    {
        [Theory]
        [InlineData("sh000", "2.3.98", "2.3.99", 1)]
        [InlineData("sh000", "2.3.99", "2.4.0", 1)]
        [InlineData("u1", "1.9", "2.0", 0)]
        public void UserVersionOffersTheNextVersionAndOnlySh000MayPublishIt(string logName, string current, string next, int canSet)
        {
            // UserVersionViewModel reads the file by this very expression
            new Config { CurVersion = current }.SaveConfig(AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config");
            LoginInfo.CurrentUser.log_name = logName;

            var vm = new UserVersionViewModel();

            Assert.Equal(current, vm.CurVersion);
            Assert.Equal(next, vm.NewVersion);
            Assert.Equal(canSet, vm.CanSet);
        }
    }
}
