/*
 * Command-line entry point that turns its arguments into one IIS configuration change: creating or
 * deleting a virtual directory under the default site, or adding or removing an ISAPI/CGI
 * restriction entry. Main has ParseParms store the arguments in the instance fields. It prints
 * usage when there are no arguments or parsing fails, and otherwise calls DoAction, which hands
 * the stored fields to a WebManager. ParseParms must run first, because DoAction reads only the
 * fields it fills. An exception from parsing or from the configuration calls is printed as its
 * message on the console instead of ending the process with a stack trace.
 */
using System;
using Microsoft.Web.Administration;

namespace CrtVDir_IIS7
{
    class CrtVDir_IIS7
    {
        /// <summary>
        /// The command chosen by the first argument; DoAction maps each value to exactly one
        /// WebManager call.
        /// </summary>
        enum opType
        {
            CREATE_VIR_DIR,
            DELETE_VIR_DIR,
            ADD_ISAPI_CGI_PERMISSION,
            REMOVE_ISAPI_CGI_PERMISSION,
        }

        opType operation;

        /// <summary>
        /// Bit flags added together by the user, as listed in ShowBanner; a CD command without a
        /// fourth argument keeps 1, which BuildAccessPolicyStr turns into "Read".
        /// </summary>
        int permissions = 1; // default is read-only
        string virDirAlias;
        string virDirPath;

        string isapiCgiPath;
        string isapiCgiDesc;
        /// <summary>
        /// Stays false unless a fourth CRISAPICGI argument parses as a boolean.
        /// </summary>
        bool isapiCgiAllowed;

        static void Main(string[] args)
        {
            CrtVDir_IIS7 newVDir = new CrtVDir_IIS7();

            try
            {
                // The length check must come first, since ParseParms reads args[0] without
                // checking for an empty array.
                if(args.Length == 0 || !newVDir.ParseParms(args))
                {
                    newVDir.ShowBanner();
                    return;
                }

                newVDir.DoAction();
            }
            catch (System.ApplicationException ex)
            {
                Console.WriteLine(ex.Message);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return;
        }
        private void DoAction()
        {
            // Constructing WebManager opens the server configuration, so a failure there surfaces
            // as an exception caught in Main.
            WebManager webMgr = new WebManager();

            switch (operation)
            {
                case opType.CREATE_VIR_DIR:
                    webMgr.CreateVirtualRoot(virDirAlias, virDirPath, permissions);
                    break;

                case opType.DELETE_VIR_DIR:
                    webMgr.DeleteVirtualRoot(virDirAlias);
                    break;

                case opType.ADD_ISAPI_CGI_PERMISSION:
                    webMgr.CreateIsapiCGIRestrictions(isapiCgiPath, isapiCgiDesc, isapiCgiAllowed);
                    break;

                case opType.REMOVE_ISAPI_CGI_PERMISSION:
                    webMgr.DeleteIsapiCGIRestrictions(isapiCgiPath);
                    break;

                default:
                    break;
            }

            return;
        }

        /// <summary>
        /// Returns true only when the command name matches exactly, with case counting, and the
        /// argument count fits that command; unknown names return false. The operation field is set
        /// from the command name even when the count is wrong, but Main then shows usage and never
        /// uses it.
        /// </summary>
        private bool ParseParms(string[] args)
        {
            bool ret = false;
            int argsCnt = args.Length;

            if (args[0].Equals("CD"))
            {
                operation = opType.CREATE_VIR_DIR;

                switch (argsCnt)
                {
                    case 4:
                        // Int32.Parse throws on non-numeric text such as "read", and that
                        // exception reaches the generic catch in Main.
                        permissions = Int32.Parse(args[3]);
                        // Continues into the three-argument case so the path and alias are still
                        // read; for example "CD C:\site web1 5" gives permissions 5, path C:\site
                        // and alias web1.
                        goto case 3;

                    case 3:
                        virDirAlias = args[2];
                        virDirPath = args[1];
                        ret = true;
                        break;

                    default:
                        break;
                }
            }
            else if (args[0].Equals("RD"))
            {
                operation = opType.DELETE_VIR_DIR;

                switch (argsCnt)
                {
                    case 2:
                        virDirAlias = args[1];
                        ret = true;
                        break;

                    default:
                        break;
                }
            }
            else if (args[0].Equals("CRISAPICGI"))
            {
                operation = opType.ADD_ISAPI_CGI_PERMISSION;

                switch (argsCnt)
                {
                    case 4:
                        // Boolean.Parse accepts "true" or "false" in any letter case and throws on
                        // anything else.
                        isapiCgiAllowed = Boolean.Parse(args[3]);
                        goto case 3;

                    case 3:
                        isapiCgiDesc = args[2];
                        isapiCgiPath = args[1];
                        ret = true;
                        break;

                    default:
                        break;
                }
            }
            else if (args[0].Equals("RMISAPICGI"))
            {
                operation = opType.REMOVE_ISAPI_CGI_PERMISSION;

                switch (argsCnt)
                {
                    case 2:
                        isapiCgiPath = args[1];
                        ret = true;
                        break;

                    default:
                        break;
                }
            }

            return ret;
        }

        private void ShowBanner()
        {
            Console.WriteLine("CrtVDir_IIS7.exe CD <path> <alias> [<permissions>]");
            Console.WriteLine("CrtVDir_IIS7.exe RD <alias>");
            Console.WriteLine("CrtVDir_IIS7.exe CRISAPICGI <isapiCgiPath> <isapiCgiDesc> [<isapiCgiAllowed>]");
            Console.WriteLine("CrtVDir_IIS7.exe RMISAPICGI <isapiCgiPath>");
            Console.WriteLine("");
            Console.WriteLine("path - physical path to which Virtual Directory will refer to");
            Console.WriteLine("alias - name for the virtual directory");
            Console.WriteLine("permissions (default value is 1) - add desired constants below together");
            Console.WriteLine("\t1 = Read Access");
            Console.WriteLine("\t4 = Execute Access (including Script)");
            Console.WriteLine("\t512 = Script Access");
            Console.WriteLine("");

            Console.WriteLine("isapiCgiPath - physical path to isapi/cgi extention");
            Console.WriteLine("isapiCgiDesc - description for the isapi/cgi extention");
            Console.WriteLine("isapiCgiAllowed (default value is false) - true for Execute right");
        }

    }
}
