/*
 * Registers or unregisters a COM type library file from the command line. Main needs exactly two
 * non-blank arguments and resolves the second to a .tlb path beside the running assembly. With -r
 * in any letter case, the library is loaded without registering and then registered. With -u, it
 * is loaded, its attributes are read, and it is unregistered by GUID, version, locale and
 * platform. Either switch prints Succeed or Failed, while bad arguments or an unknown switch end
 * silently.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using ComTypes = System.Runtime.InteropServices.ComTypes;
using vdVersionInfo;

namespace vdRegTLB
{
    class Program
    {
        /// <summary>
        /// Member order gives REGKIND_NONE the value 2, which is passed to LoadTypeLibEx so that
        /// loading alone writes nothing to the registry; registration is done separately by
        /// RegisterTypeLib.
        /// </summary>
        internal enum REGKIND { REGKIND_DEFAULT, REGKIND_REGISTER, REGKIND_NONE };

        /// <summary>
        /// Each call returns its HRESULT, so hr is 0 only on success.
        /// </summary>
        [DllImport("oleaut32.dll", CharSet = CharSet.Auto)]
        private static extern int UnRegisterTypeLib(ref Guid libID, Int16 wVerMajor, Int16 wVerMinor, int lcid, ComTypes.SYSKIND syskind);

        [DllImport("oleaut32.dll", CharSet = CharSet.Auto)]
        private static extern int LoadTypeLibEx(String strTypeLibName, REGKIND regKind, out ITypeLib TypeLib);

        [DllImport("oleaut32.dll", CharSet = CharSet.Auto)]
        private static extern int RegisterTypeLib(ITypeLib TypeLib, string szFullPath, string szHelpDirs);

        static bool RegisterVdrawi5TLB(string tlbname)
        {
            int hr = -1;

            try
            {
                ITypeLib TypeLib = null;
                hr = LoadTypeLibEx(tlbname, REGKIND.REGKIND_NONE, out TypeLib);

                // Success of the load is judged by the returned interface rather than hr; the
                // registered path and the help directory both come from the resolved full path.
                if (TypeLib != null)
                {
                    hr = RegisterTypeLib(TypeLib, tlbname, System.IO.Path.GetDirectoryName(tlbname));
                    if (hr == 0) return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        static bool UnRegisterVdrawi5TLB(string tlbname)
        {
            bool ret = false;
            int hr = -1;
            ITypeLib TypeLib = null;
            IntPtr plibattr = IntPtr.Zero;

            try
            {
                hr = LoadTypeLibEx(tlbname, REGKIND.REGKIND_NONE, out TypeLib);
                if (TypeLib != null)
                {
                    TypeLib.GetLibAttr(out plibattr);
                    if (plibattr != IntPtr.Zero)
                    {
                        // Copies the native TYPELIBATTR so that its GUID, version, locale and
                        // platform identify the exact registration to remove.
                        ComTypes.TYPELIBATTR typelibattr = (ComTypes.TYPELIBATTR)Marshal.PtrToStructure(plibattr, typeof(ComTypes.TYPELIBATTR));
                        hr = UnRegisterTypeLib(ref typelibattr.guid, typelibattr.wMajorVerNum, typelibattr.wMinorVerNum, typelibattr.lcid, typelibattr.syskind);

                        if (hr == 0)
                        {
                            ret = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The attribute block from GetLibAttr is freed through the same library; plibattr
                // only becomes nonzero once TypeLib was obtained, so TypeLib is not null here.
                if (plibattr != IntPtr.Zero)
                {
                    TypeLib.ReleaseTLibAttr(plibattr);
                }
            }

            return ret;
        }

        private static string getTLBFileName(string arg)
        {
            if (arg == null) return null;

            try
            {
                string filename = Path.GetFileName(arg.Trim());
                Uri u = new Uri(new Uri(typeof(Program).Assembly.GetName().CodeBase), filename);
                filename = Path.GetFullPath(u.LocalPath);
                if (filename.ToUpper().EndsWith(".TLB"))
                    return filename;
            }
			catch
			{
			}
            return null;
        }
        
        static void Main(string[] args)
        {
            // Confirm command line arguments
            if (args.Length != 2) return;
            if (args[0] == null || args[1] == null || args[0].Trim() == "" || args[1].Trim() == "") return;

            string tlbfile = getTLBFileName(args[1]);
            if (tlbfile == null) return;

            if (string.Compare(args[0], "-r", true) == 0)
            {
                if (RegisterVdrawi5TLB(tlbfile))
                    Console.Out.Write("\nSucceed.");
                else
                    Console.Out.Write("\nFailed.");
            }
            else if (string.Compare(args[0], "-u", true) == 0)
            {
                if (UnRegisterVdrawi5TLB(tlbfile))
                    Console.Out.Write("\nSucceed.");
                else
                    Console.Out.Write("\nFailed.");
            }
        }
    }
}
