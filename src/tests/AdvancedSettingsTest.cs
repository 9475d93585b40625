/*
 * NUnit fixture with one test that builds a PrebootManager and calls AdvancedSettings; it passes
 * as long as that call returns without throwing.
 */
using System.Runtime.InteropServices;
using NUnit.Framework;



namespace Wave.Preboot.tests
{
    [ComVisible(false), TestFixture]
    public class AdvancedSettingsTest
    {
        public AdvancedSettingsTest()
        {
        }

        [SetUp]
        public void Setup()
        {
        }

        [Test]
        public void LaunchAdvanced()
        {
            PrebootManager pm = new PrebootManager();
            pm.AdvancedSettings();
        }
        
    }
}
