/*
 * Checks that the compiled WPF resource tables of the main program and the TFT executable contain
 * the window entries their startup code loads.
 */
using Przywolywacz.Models;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xunit;

namespace Przywolywacz.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Returns every key in the assembly's "&lt;name&gt;.g.resources" manifest resource, where
        /// compiled XAML is stored as .baml entries.
        /// </summary>
        static string[] Baml(Assembly program)
        {
            using (ResourceReader reader = new ResourceReader(program.GetManifestResourceStream(program.GetName().Name + ".g.resources")))
                return reader.Cast<DictionaryEntry>().Select(x => (string)x.Key).ToArray();
        }

        [Fact]
        public void BothAppsFindMainWindowAtTheirStartupUri()
        {
            // each App's StartupUri="MainWindow.xaml" is resolved from the root of its own assembly
            Assert.Contains("mainwindow.baml", Baml(typeof(Wezwanie).Assembly));
            // LoadFile needs an absolute path, so the executable must already sit in the test
            // output directory.
            Assembly tft = Assembly.LoadFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrzywolywaczTFT.exe"));
            Assert.Contains("mainwindow.baml", Baml(tft));
            Assert.Contains("administracjawindow.baml", Baml(tft));
        }
    }
}
