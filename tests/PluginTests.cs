/*
 * Checks the ribbon built on start. RibbonApplication prints each button as "[ribbon] command:
 * text", so captured console output gives the button commands in order, and these must match the
 * five names registered through CommandMethod attributes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Runtime;
using CaldeTo.ACADApplication;
using Xunit;

namespace CaldeTo.Tests
{
    public class PluginTests
    {
        [Fact]
        public void PluginStartsWithFiveRibbonButtonsEachBoundToItsCommand()
        {
            StringWriter ribbon = new StringWriter();
            TextWriter stdout = Console.Out;
            Console.SetOut(ribbon);
            try
            {
                new ACADCommands().Initialize();
            }
            finally
            {
                Console.SetOut(stdout);
            }

            // Substring(9, ...) drops the nine-character "[ribbon] " prefix and cuts at the first
            // colon.
            string[] buttons = ribbon.ToString().Split('\n').Where(l => l.StartsWith("[ribbon] ")).Select(l => l.Substring(9, l.IndexOf(':') - 9)).ToArray();
            Assert.Equal(new[] { "LKSYPW", "LKSYHC", "LKSYFH", "LKSYFHD", "LKSYBOM" }, buttons);
            Assert.Equal(buttons.OrderBy(b => b), typeof(ACADCommands).GetMethods()
                .SelectMany(m => m.GetCustomAttributes<CommandMethodAttribute>()).Select(a => a.GlobalName).OrderBy(n => n));
        }
    }
}
