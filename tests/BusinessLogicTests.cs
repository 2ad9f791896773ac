/*
 * Tests the plug-in's business logic against the registry, the temp folder, the MagiCAD server and
 * the AutoCAD drawing. The tests cover version text and server-URL lookup, temp-file clearing,
 * project systems and product packages, extended data, Q-model parameter strings and per-section
 * settings. Several tests change shared state: registry values, the project's products, the
 * drawing and XDG_DATA_HOME. The MagiCOM tests use distinct user codes (LKTEST1, LKTEST3) because
 * no test removes a product it adds to the project.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using CaldeTo.BusinessLogic;
using Microsoft.Win32;
using Welvidor.ACADUtils;
using Xunit;
using AcadApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace CaldeTo.Tests
{
    public class AppConstantsTests
    {
        [Fact]
        public void MagiCADVersionTextNeedsEightDigits()
        {
            // 20161100 gives the first four digits, a dot and the next two, dropping the last two;
            // a seven-digit number must throw instead of giving wrong text.
            Assert.Equal("2016.11", AppConstants.GetMagiCADVersionAsString(20161100));
            Assert.Throws<Exception>(() => AppConstants.GetMagiCADVersionAsString(2016110));
        }

        [Fact]
        public void ServerUrlComesFromCurrentUserThenLocalMachineThenDefault()
        {
            // Both keys use the same settings path, so the lookup order is checked by deleting the
            // current-user value first and then the machine value.
            using (RegistryKey user = Registry.CurrentUser.CreateSubKey(AppConstants.RegistrySettings))
            using (RegistryKey machine = Registry.LocalMachine.CreateSubKey(AppConstants.RegistrySettings))
            {
                user.SetValue("ServerUrl", "http://localhost:8081/user");
                machine.SetValue("ServerUrl", "http://localhost:8082/machine");
                Assert.Equal("http://localhost:8081/user", AppConstants.GetServerURL());
                user.DeleteValue("ServerUrl");
                Assert.Equal("http://localhost:8082/machine", AppConstants.GetServerURL());
                machine.DeleteValue("ServerUrl");
                // With neither value set, the default is the same URL the LK server listens on
                // when started without an argument.
                Assert.Equal("http://localhost/lk", AppConstants.GetServerURL());
            }
        }

        [Fact]
        public void ClearingTempFilesSkipsALockedOne()
        {
            string locked = AppConstants.GetApplicationTempFilePath("locked.qpd");
            string free = AppConstants.GetApplicationTempFilePath("free.qpd");
            File.WriteAllText(free, "free");
            // FileShare.None holds the file exclusively, so clearing cannot delete it; the test
            // expects clearing to go on and remove the other file rather than stop or throw.
            using (FileStream stream = new FileStream(locked, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                AppConstants.ApplicationTempFilesClear();
                Assert.False(File.Exists(free));
                Assert.True(File.Exists(locked));
            }
            // Once the stream is closed, a second clear removes the file that was locked.
            AppConstants.ApplicationTempFilesClear();
            Assert.False(File.Exists(locked));
        }
    }

    public class MagiComUtilsTests
    {
        private readonly MagiComUtils utils = MagiComUtils.GetMagiComUtilsInstance();
        private readonly MagiCOM mc = new MagiCOM();

        [Fact]
        public void HeatingSystemsComeWithTheirLiquid()
        {
            // The expected figures for system 4 (difference 5, capacity 4184, density 1000) and
            // the system counts depend on the project file that the MagiCAD server reads.
            MagiProjHeatingSystem floorHeating = utils.GetProjectSystems("Heating").OfType<MagiProjHeatingSystem>().Single(s => s.ID == "4");
            Assert.Equal(5, floorHeating.TemperatureDifference);
            Assert.Equal(4184, floorHeating.Liquid.HeatCapacity);
            Assert.Equal(1000, floorHeating.Liquid.Density);
            Assert.Equal(3, utils.GetProjectSystems("Heating").Count);

            Assert.Equal(new[] { "1", "2" }, utils.GetProjectSystems("Water").Select(s => s.ID));
            // Water systems must come back as plain systems, not the heating subtype that carries
            // a liquid.
            Assert.DoesNotContain(utils.GetProjectSystems("Water"), s => s is MagiProjHeatingSystem);
        }

        [Fact]
        public void UserCodeIsInUseOnceItsProductIsInTheProject()
        {
            // LKTEST1 must be absent before the test runs. The test's own assembly serves as the
            // data file because it surely exists, and the MagiCAD server here checks only that the
            // file exists.
            Assert.False(utils.IsUserCodeInUse("LKTEST1"));
            Assert.Equal(0, utils.AddDeviceToMagiCADProject(typeof(MagiComUtilsTests).Assembly.Location, "hManifoldType", "LKTEST1", "LK-RF-4", "LK-RF-4"));
            Assert.True(utils.IsUserCodeInUse("LKTEST1"));
            Assert.False(utils.IsUserCodeInUse("LKTEST2"));
        }

        [Fact]
        public void PackageGathersItsPartsUnderTheMainPart()
        {
            string file = typeof(MagiComUtilsTests).Assembly.Location;
            utils.AddDeviceToMagiCADProject(file, "hManifoldType", "LKTEST3", "LK-RF-4", "LK-RF-4");
            string manifold, cabinet;
            // The manifold needs its product in the project first, and the call also creates a
            // branch part in the manifold's package. The Q-model cabinet names an existing file
            // instead, gets a package of its own and is therefore its own main part.
            mc.CreatePart("<CreatePart Type='EWAPART_MANIFOLD' UserCode='LKTEST3' System='4'/>", out manifold);
            mc.CreatePart("<CreatePart Type='EWAPART_QMODEL' File='" + file + "'/>", out cabinet);

            AcadHandlesList manifoldParts = utils.GetPackagePartList(manifold);
            // Single with h != manifold asserts that the manifold's package holds exactly two
            // parts.
            string branch = manifoldParts.Single(h => h != manifold);
            Assert.True(utils.IsPartOfType(branch, "EWAPART_EXTPART_NBRANCH"));
            Assert.True(utils.IsPartOfType(manifold, "EWAPART_MANIFOLD"));
            Assert.Equal(cabinet, utils.GetPackageMainPart(cabinet));

            // Merging is expected to make the manifold, the first handle in the list, the main
            // part of all three parts, so the branch's package then counts the cabinet too.
            manifoldParts.Add(cabinet);
            Assert.Equal(manifold, utils.CreateProductPackage(manifoldParts));
            Assert.Equal(manifold, utils.GetPackageMainPart(cabinet));
            Assert.Equal(3, utils.GetPackagePartList(branch).Count());
        }
    }

    public class XDataUtilsTests
    {
        [Fact]
        public void LongValueIsKeptInSeveralStringsAndReadBackWhole()
        {
            // A line appended to the active drawing carries the data; the XData calls take its
            // handle as text.
            ObjectId id = AcadApplication.DocumentManager.MdiActiveDocument.Database.Append(new Line(Point3d.Origin, new Point3d(1, 1, 0)));
            string handle = id.Handle.ToString();
            // Sixty 12-character elements, 59 commas and the 10-character wrapper make 789
            // characters, a value that has to be split into several strings and joined back.
            string json = "{\"BOM\":[" + string.Join(",", Enumerable.Repeat("{\"Amount\":1}", 60)) + "]}";

            Assert.True(XDataUtils.SetXData(handle, AppConstants.XDataApplicationName, "Other", "kept"));
            // Writing "old" first checks that the longer value replaces the earlier one rather
            // than being added to it, and that "Other" under the same application survives both
            // writes.
            Assert.True(XDataUtils.SetXData(handle, AppConstants.XDataApplicationName, AppConstants.XDataVariableName, "old"));
            Assert.True(XDataUtils.SetXData(handle, AppConstants.XDataApplicationName, AppConstants.XDataVariableName, json));

            Assert.Equal(json, XDataUtils.GetXData(handle, AppConstants.XDataApplicationName, AppConstants.XDataVariableName));
            Assert.Equal("kept", XDataUtils.GetXData(handle, AppConstants.XDataApplicationName, "Other"));
            // A matching variable name under another application name must give null.
            Assert.Null(XDataUtils.GetXData(handle, "OtherApplication", AppConstants.XDataVariableName));
        }
    }

    public class QModelParametersTests
    {
        [Fact]
        public void ParametersAreNameValuePairs()
        {
            // Pairs are split on semicolons, with spaces around them ignored; a name without "="
            // must give null, not an empty string.
            QModelParameters parameters = new QModelParameters("HBX=700; WBX=900;DBX");
            Assert.Equal("700", parameters.GetQModelParam("HBX"));
            Assert.Equal("900", parameters.GetQModelParam("WBX"));
            Assert.Null(parameters.GetQModelParam("DBX"));
        }
    }

    public class PotableWaterTests
    {
        [Fact]
        public void SettingsAreKeptPerSection()
        {
            // XDG_DATA_HOME points at a fresh folder, so the first load finds no saved settings
            // and must show the section's defaults.
            string dataHome = Path.Combine(Path.GetTempPath(), "CaldeToTests" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            PotableWater heatingCooling = new PotableWater(AppConstants.ACAD_Command_HeatingCooling);
            heatingCooling.LoadSettings();
            Assert.Equal("LKHC", heatingCooling.UserCode);
            Assert.Equal(250, heatingCooling.InstallationHeight_mm);
            Assert.All(heatingCooling.MCSystems, s => Assert.IsType<MagiProjHeatingSystem>(s));
            // The section URL is the server URL plus the section name and a session query, the
            // form the LK server answers with a section page.
            Assert.StartsWith(AppConstants.GetServerURL() + "/HeatingCooling?session=", heatingCooling.GetServerURL());

            heatingCooling.MCSystemID = "5";
            heatingCooling.MCPipeSerieID = "102";
            heatingCooling.InstallationHeight_mm = 400;
            heatingCooling.UserCode = "LKHC7";
            heatingCooling.Description = "Cooling, 2nd floor";
            heatingCooling.SaveSettings();

            PotableWater again = new PotableWater(AppConstants.ACAD_Command_HeatingCooling);
            again.LoadSettings();
            // Comparing boxed values as object arrays checks all five at once; 400.0 must be a
            // double to equal the boxed InstallationHeight_mm.
            Assert.Equal(new object[] { "5", "102", 400.0, "LKHC7", "Cooling, 2nd floor" },
                new object[] { again.MCSystemID, again.MCPipeSerieID, again.InstallationHeight_mm, again.UserCode, again.Description });

            // The potable-water section keeps its own defaults and water systems, unaffected by
            // the heating-cooling settings saved above.
            PotableWater potableWater = new PotableWater(AppConstants.ACAD_Command_PotableWater);
            potableWater.LoadSettings();
            Assert.Equal("LKPW", potableWater.UserCode);
            Assert.Equal(new[] { "1", "2" }, potableWater.MCSystems.Select(s => s.ID));
            Directory.Delete(dataHome, true);
        }
    }
}
