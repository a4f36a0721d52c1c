/*
 * Hooks a message box class in a separately loaded assembly into the container's setup and
 * teardown. Install loads that assembly by name, finds its non-public static Init through
 * reflection, caches it in a static field shared by all instances, and calls it with the site and
 * container context. Uninstall calls the same method with two nulls and clears the cache.
 */
namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    using DRAVEVIO.Robotics.Taf.Base;
    using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
    using System;
    using System.Reflection;

    [Tac(TacContainerType.Server)]
    public class GTPUMessageBoxServer : ITacSetup
    {
        // Fields
        private static MethodInfo _mi = null;

        // Methods
        void ITacSetup.Uninstall()
        {
            if (_mi != null)
            {
                // Passing two nulls to Init serves as teardown. Clearing the cache lets a later
                // Install run again.
                _mi.Invoke(null, new object[] { null, null });
                _mi = null;
            }
        }

        bool ITacSetup.Install(object tafSite, object initData)
        {
            try
            {
                // A null site, or an Init already cached, skips all work.
                if ((tafSite != null) && (_mi == null))
                {
                    TacContainerContext context = null;
                    ITafSite site = (ITafSite) tafSite;
                    site.GetContainerContext(this, out context);
                    Assembly assembly = TafAssembly.Load("DRAVEVIO.Robotics.GTPU.Windows.Forms.dll");
                    Type type = assembly.GetType("DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMessageBox");
                    // If Init is not found, the field stays null, so a later Install tries again.
                    _mi = type.GetMethod("Init", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                    if (_mi != null)
                    {
                        _mi.Invoke(null, new object[] { tafSite, context });
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception, including a missing type, is handed to the helper with the method
                // name.
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "ITacSetup.Install", exception);
            }
            // Install returns true whether or not Init was found and called.
            return true;
        }
    }
}
