/*
 * Tests the view model of the dialog that takes a manifold's calculation data. Each test builds it
 * on the current dispatcher with heating system 4, liquid (4184, 1000) and a chosen temperature
 * difference. The tests cover flow, the sign and limits of the temperature difference, kilopascal
 * input, and what Finish and Cancel hand out.
 */
using System;
using System.Windows.Threading;
using CaldeTo.UI;
using Welvidor.ACADUtils;
using Welvidor.ACADUtils.Data;
using Xunit;

namespace CaldeTo.Tests
{
    public class CalcDataDialogViewModelTests
    {
        private static MagiProjHeatingSystem System(double temperatureDifference) =>
            new MagiProjHeatingSystem("4", "Floor heating", MagiDefines.EWA_SystemType.EWA_SYSTEMTYPE_HEAT, "GV1", new MagiProjLiquid(4184, 1000), temperatureDifference);

        private static CalcDataDialogViewModel ViewModel(double temperatureDifference, ManifoldPredefinedCalcData calcData) =>
            new CalcDataDialogViewModel(Dispatcher.CurrentDispatcher, System(temperatureDifference), calcData);

        [Fact]
        public void FlowComesFromTheHeatingPowerAndTheSystemsLiquid()
        {
            CalcDataDialogViewModel vm = ViewModel(20, new ManifoldPredefinedCalcData { HeatingPower = 4184 });

            // 4184 / (4184 × 20) = 0.05, and 0.05 × 3600 = 180 per hour; the capacity is shown
            // divided by 1000, as 4.184.
            Assert.Equal(0.05, vm.Flow);
            Assert.Equal(180, vm.Flow_lh);
            Assert.Equal(4.184, vm.LiquidSpecificHeatCapacity);
        }

        [Fact]
        public void TemperatureDifferenceDropsItsSignAndKeepsToItsLimits()
        {
            // The system's -3 becomes 3, and an entered -20 becomes 20. Entries above 999 are held
            // at 999, and while the field has focus an entry of 0 is raised to 0.001.
            CalcDataDialogViewModel vm = ViewModel(-3, null);
            Assert.Equal(3, vm.SystemDeltaT);
            Assert.Equal(3, vm.DeltaT);

            vm.DeltaT = -20;
            Assert.Equal(20, vm.DeltaT);
            vm.DeltaT = 5000;
            Assert.Equal(999, vm.DeltaT);
            vm.DeltaTFocused = true;
            vm.DeltaT = 0;
            Assert.Equal(0.001, vm.DeltaT);
        }

        [Fact]
        public void PressureDropIsEnteredInKilopascals()
        {
            CalcDataDialogViewModel vm = ViewModel(20, null);

            // 12.5 kPa is stored as 12500 in PressureDrop, and a negative entry is stored as 0.
            vm.PressureDrop_kPa = 12.5;
            Assert.Equal(12500, vm.PressureDrop);
            vm.PressureDrop_kPa = -1;
            Assert.Equal(0, vm.PressureDrop);
        }

        [Fact]
        public void FinishHandsOutTheDataWithDeltaTZeroForTheSystemsDifference()
        {
            ManifoldPredefinedCalcData calcData = new ManifoldPredefinedCalcData { HeatingPower = 4184, PressureDrop = 10000 };
            CalcDataDialogViewModel vm = ViewModel(20, calcData);
            // Before Finish, GetData gives null. Finish hands back the very object it was given,
            // with DeltaT and DeltaTMode set to 0 when the system's own difference is kept; an
            // explicit DeltaT of 10 with mode 1 survives.
            Assert.Null(vm.GetData());

            Assert.True(vm.FinishCommand.CanExecute(null));
            vm.FinishCommand.Execute(null);
            Assert.Same(calcData, vm.GetData());
            Assert.Equal(0, calcData.DeltaT);
            Assert.Equal(0, calcData.DeltaTMode);

            ManifoldPredefinedCalcData given = new ManifoldPredefinedCalcData { HeatingPower = 4184, PressureDrop = 10000, DeltaT = 10, DeltaTMode = 1 };
            vm = ViewModel(20, given);
            Assert.Equal(10, vm.DeltaT);
            vm.FinishCommand.Execute(null);
            Assert.Equal(10, vm.GetData().DeltaT);
        }

        [Fact]
        public void CancelHandsOutNothing()
        {
            CalcDataDialogViewModel vm = ViewModel(20, new ManifoldPredefinedCalcData { HeatingPower = 4184, PressureDrop = 10000 });
            // After Cancel, GetData stays null and Finish can no longer run.
            vm.CancelCommand.Execute(null);

            Assert.Null(vm.GetData());
            Assert.False(vm.FinishCommand.CanExecute(null));
        }
    }
}
