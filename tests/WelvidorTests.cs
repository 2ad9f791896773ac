/*
 * xUnit tests covering three areas: the MagiCOM wrapper's call tracking and error reporting,
 * ACADUtils object selection and handle checking, and the DeltaTMode switch on
 * ManifoldPredefinedCalcData. The assembly attribute runs the tests one at a time. Console input
 * is process-wide and the selection test replaces it, and the selection test also works on the
 * active AutoCAD document.
 */
using System;
using System.IO;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Welvidor.ACADUtils;
using Welvidor.ACADUtils.Data;
using Xunit;
using AcadApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CaldeTo.Tests
{
    public class MagiCOMTests
    {
        /// <summary>
        /// Creates a part of type EWAPART_QMODEL whose File attribute is this test assembly's own
        /// path. The handle is returned through CreatePart's out parameter.
        /// </summary>
        private static string CreateQModel(MagiCOM mc)
        {
            string handle;
            mc.CreatePart("<CreatePart Type='EWAPART_QMODEL' File='" + typeof(MagiCOMTests).Assembly.Location + "'/>", out handle);
            return handle;
        }

        [Fact]
        public void TracksTheCallAndItsResult()
        {
            MagiCOM mc = new MagiCOM();
            string handle = CreateQModel(mc);

            Assert.Equal(0, mc.SetPartAtt(handle, "/part/description", "Cabinet"));
            // GetLastCallString gives the latest call as text, with each argument quoted in order.
            // It is checked here, before GetPartAtt becomes the latest call.
            Assert.Equal("int setPartAtt ( '" + handle + "', '/part/description', 'Cabinet' )", mc.GetLastCallString());
            string value;
            Assert.Equal(0, mc.GetPartAtt(handle, "/part/description", out value));
            Assert.Equal("Cabinet", value);
        }

        [Fact]
        public void FailedCallThrowsWithMagiCADsErrorMessage()
        {
            MagiCOM mc = new MagiCOM();
            string handle = CreateQModel(mc);
            string value;

            // With errors logged, which is the default this test relies on, a failing call throws
            // a MagiCOMException that carries MagiCAD's message and error code -2.
            MagiCOMException ex = Assert.Throws<MagiCOMException>(() => mc.GetPartAtt(handle, "/part/nothing", out value));
            Assert.Equal("Part " + handle + " has no attribute /part/nothing", ex.Message);
            Assert.Equal(-2, ex.ErrorCode);

            // With LogErrors off, the same failure comes back as the return value instead of as an
            // exception.
            mc.LogErrors = false;
            Assert.Equal(-2, mc.GetPartAtt(handle, "/part/nothing", out value));
        }

        [Fact]
        public void CallWithoutMagiCADThrowsNotLoaded()
        {
            MagiCOM mc = new MagiCOM();
            // As after a failed COM lookup in the constructor.
            typeof(MagiCOM).GetField("mMc", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(mc, null);
            // With both COM fields null, GetVersion throws before reaching MagiCAD and leaves
            // "MagiCAD is not loaded" as its last call string.
            typeof(MagiCOM).GetField("mMc202107", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(mc, null);

            Assert.Throws<Welvidor.Utils.ApplicationException>(() => mc.GetVersion());
            Assert.Equal("MagiCAD is not loaded", mc.GetLastCallString());
        }
    }

    public class ACADUtilsTests
    {
        [Fact]
        public void SelectObjectsGivesTheHandlesTypedOrCancels()
        {
            Database db = AcadApplication.DocumentManager.MdiActiveDocument.Database;
            ObjectId a = db.Append(new Line(Point3d.Origin, new Point3d(1, 0, 0)));
            ObjectId b = db.Append(new Line(Point3d.Origin, new Point3d(0, 1, 0)));
            // The first input line holds both handles and the next line is empty. The second
            // SelectObjects call is expected to report Cancelled and an empty list.
            Console.SetIn(new StringReader(a.Handle + " " + b.Handle + "\n\n"));
            SelectObjectsRetVal retVal = SelectObjectsRetVal.Error;

            AcadHandlesList selected = ACADUtils.SelectObjects("Select", ref retVal, false);
            Assert.Equal(SelectObjectsRetVal.OK, retVal);
            // The handles are expected in lower case, in the order they were typed.
            Assert.Equal(new[] { a.Handle.ToString().ToLower(), b.Handle.ToString().ToLower() }, selected.GetHandlesList());

            selected = ACADUtils.SelectObjects("Select", ref retVal, false);
            Assert.Equal(SelectObjectsRetVal.Cancelled, retVal);
            Assert.Empty(selected);
        }

        /// <summary>
        /// "1A3" is hex and above zero. "0" is zero, empty and null give no handle, and "Z1" is not
        /// hex.
        /// </summary>
        [Theory]
        [InlineData("1A3", true)]
        [InlineData("0", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        [InlineData("Z1", false)]
        public void RealAcadHandleIsHexAboveZero(string handle, bool real)
        {
            Assert.Equal(real, AcadHandlesList.IsRealAcadHandle(handle));
        }
    }

    public class ManifoldPredefinedCalcDataTests
    {
        [Fact]
        public void DeltaTModeTakesZeroOrOneWhateverTheTemperatureDifference()
        {
            ManifoldPredefinedCalcData data = new ManifoldPredefinedCalcData { DeltaT = 20 };

            // 1 sets UseTemperatureByPart and 0 clears it, although DeltaT is 20. Any other value,
            // such as 2, must throw exactly System.Exception, since Assert.Throws matches the
            // exact type.
            data.DeltaTMode = 1;
            Assert.True(data.UseTemperatureByPart);
            data.DeltaTMode = 0;
            Assert.False(data.UseTemperatureByPart);
            Assert.Throws<System.Exception>(() => data.DeltaTMode = 2);
        }
    }
}
