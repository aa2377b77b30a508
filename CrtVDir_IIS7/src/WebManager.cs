/*
 * Applies changes to the IIS server configuration through Microsoft.Web.Administration: virtual
 * directories under the root application of "Default Web Site", their handler access policy, and
 * entries in the isapiCgiRestriction section. One ServerManager, and the applicationHost
 * configuration it returns, are created in the constructor and shared by every method. Edits made
 * through either object are saved together by the single CommitChanges call that ends each public
 * method. Each public method first looks up an existing entry by exact, case-sensitive string
 * comparison, then updates, adds or removes it, so repeating a create or delete with the same key
 * leaves at most one entry. A null key makes a public method do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Web.Administration;

namespace CrtVDir_IIS7
{
    class WebManager
    {
        private const string DEF_WEB_SITE = "Default Web Site";
        private const string FORWARDSLASH = "/";

        private ServerManager serverManager;
        private Configuration appHostConfig;        // applicationHost.config is the equivalent of server-level web.config

        public WebManager()
        {
            // Get the application configuration for Site
            serverManager = new ServerManager();
            if (serverManager == null)
            {
                throw new System.ApplicationException("Exception in getting the Server Manager");
            }

            // Sections read and changed through this object are saved by
            // serverManager.CommitChanges along with the virtual directory edits.
            appHostConfig = serverManager.GetApplicationHostConfiguration();
            if (appHostConfig == null)
            {
                throw new System.ApplicationException("Exception in getting the Application Host Configuration");
            }

            return;
        }

        // public methods
        protected internal void CreateVirtualRoot(string virDirAlias, string virDirPath, int permissions)
        {
            VirtualDirectoryCollection virDirCol = null;
            VirtualDirectory virDir = null;

            if (virDirAlias != null)
            {
                // Aliases are stored with a leading slash, so "Virtual1" becomes "/Virtual1";
                // without it GetVirtualDirectory would not match the stored entry, and the
                // location path would read "Default Web SiteVirtual1".
                if(!virDirAlias.StartsWith(FORWARDSLASH))
                {
                    virDirAlias = virDirAlias.Insert(0, FORWARDSLASH);
                }

                virDirCol = GetVirtualDirectoryCollection();
                virDir = GetVirtualDirectory(virDirCol, virDirAlias);
                // An existing alias keeps its entry and only its physical path is replaced, so
                // running CD twice with different paths leaves one directory pointing at the
                // second path.
                if(virDir == null)
                {
                    virDirCol.Add(virDirAlias, virDirPath);
                }
                else
                {
                    virDir.SetAttributeValue("physicalPath", virDirPath);
                }

                // The policy is set before the commit so the directory and its access policy are
                // saved in the same write.
                SetHandlerAccessPolicy(virDirAlias, permissions);

                serverManager.CommitChanges();
             }
        }

        protected internal void DeleteVirtualRoot(string virDirAlias)
        {
            VirtualDirectoryCollection virDirCol = null;
            VirtualDirectory virDir = null;

            if (virDirAlias != null)
            {
                if(!virDirAlias.StartsWith(FORWARDSLASH))
                {
                    virDirAlias = virDirAlias.Insert(0, FORWARDSLASH);
                }

                virDirCol = GetVirtualDirectoryCollection();
                virDir = GetVirtualDirectory(virDirCol, virDirAlias);
                if (virDir != null)
                {
                    virDirCol.Remove(virDir);
                }

                // The location entry is removed whether or not a directory matched, so a leftover
                // policy for an absent directory is cleared as well.
                DeleteHandlerAccessPolicy(virDirAlias);

                serverManager.CommitChanges();
            }
        }

        protected internal void CreateIsapiCGIRestrictions(string isapiCgiPath, string isapiCgiDesc, bool isapiCgiAllowed)
        {
            ConfigurationElementCollection isapiCgiRestriction = null;
            ConfigurationElement singleIsapiCgi = null;

            if (isapiCgiPath != null && isapiCgiDesc != null)
            {

                isapiCgiRestriction = GetConfigurationElementCollection();
                singleIsapiCgi = GetConfigurationElement(isapiCgiRestriction, isapiCgiPath);
                // A new "add" element gets its path here; the description and allowed flag below
                // are written to new and existing entries alike.
                if (singleIsapiCgi == null)
                {
                    singleIsapiCgi = isapiCgiRestriction.CreateElement("add");
                    singleIsapiCgi.SetAttributeValue("path", isapiCgiPath);

                    isapiCgiRestriction.Add(singleIsapiCgi);
                }
                else
                {
                    singleIsapiCgi.SetAttributeValue("path", isapiCgiPath);
                }

                singleIsapiCgi.SetAttributeValue("description", isapiCgiDesc);
                singleIsapiCgi.SetAttributeValue("allowed", isapiCgiAllowed);

                serverManager.CommitChanges();
            }
        }

        protected internal void DeleteIsapiCGIRestrictions(string isapiCgiPath)
        {
            ConfigurationElementCollection isapiCgiRestriction = null;
            ConfigurationElement singleIsapiCgi = null;

            if (isapiCgiPath != null)
            {

                isapiCgiRestriction = GetConfigurationElementCollection();
                singleIsapiCgi = GetConfigurationElement(isapiCgiRestriction, isapiCgiPath);
                // A path that is not listed is not an error; the commit still runs with nothing
                // changed.
                if (singleIsapiCgi != null)
                {
                    isapiCgiRestriction.Remove(singleIsapiCgi);
                }

                serverManager.CommitChanges();
            }
        }

        // private method

        private void SetHandlerAccessPolicy(string virDirAlias, int permissions)
        {
            string accessPolicyStr = BuildAccessPolicyStr(permissions);
            
            // locationPath represents Default Web Site/<Virtual Directory Alias>
            // For example, if default web site's virtual directory alias = Virtual1, 
            // locationPath = Default Web Site/Virtual1
            string locationPath = DEF_WEB_SITE;
            ConfigurationSection handlersSection = null;

            locationPath += virDirAlias;

            // Passing the location path limits the handlers section to that one virtual directory
            // instead of the whole server.
            handlersSection = appHostConfig.GetSection("system.webServer/handlers", locationPath);
            handlersSection.SetAttributeValue("accessPolicy", accessPolicyStr);

            return;
        }

        private void DeleteHandlerAccessPolicy(string virDirAlias)
        {
            // locationPath represents Default Web Site/<Virtual Directory Alias>
            string locationPath = DEF_WEB_SITE;

            locationPath += virDirAlias;
            // This removes the whole location entry for the directory, not only the accessPolicy
            // attribute that SetHandlerAccessPolicy wrote.
            appHostConfig.RemoveLocationPath(locationPath);

            return;
        }

        /// <summary>
        /// Maps the flag sum to the comma-separated accessPolicy text, ignoring any bits other than
        /// 1, 4 and 512. For 517 (1 + 4 + 512) it builds "Read, Execute, Script, " and trims it to
        /// "Read, Execute, Script"; 5 gives "Read, Execute"; 0 or 2 give an empty string.
        /// </summary>
        private string BuildAccessPolicyStr(int permissions)
        {
            const int READ_PERM = 1;
            const int EXECUTE_PERM = 4;
            const int SCRIPT_PERM = 512;
            string accessPolicyStr = "";

            if ((permissions & READ_PERM) == READ_PERM)
            {
                accessPolicyStr += "Read, ";
            }

            if ((permissions & EXECUTE_PERM) == EXECUTE_PERM)
            {
                accessPolicyStr += "Execute, ";
            }

            if ((permissions & SCRIPT_PERM) == SCRIPT_PERM)
            {
                accessPolicyStr += "Script, ";
            }

            // The guard keeps Substring from getting a negative length when no flag matched.
            if (accessPolicyStr.Length > 0)
            {
                accessPolicyStr = accessPolicyStr.Substring(0, accessPolicyStr.Length - 2);                 // remove the last ", "
            }

            return accessPolicyStr;
        }

        private ConfigurationElementCollection GetConfigurationElementCollection()
        {
            ConfigurationSection sectionIsapiCgiRestriction = null;
            ConfigurationElementCollection isapiCgiRestriction = null;

            sectionIsapiCgiRestriction = appHostConfig.GetSection("system.webServer/security/isapiCgiRestriction");
            isapiCgiRestriction = sectionIsapiCgiRestriction.GetCollection();

            return isapiCgiRestriction;
        }

        /// <summary>
        /// Linear scan over the "path" attribute with an exact, case-sensitive match; if nothing
        /// matches, the loop ends with i equal to Count, and the check below turns that into a null
        /// result.
        /// </summary>
        private ConfigurationElement GetConfigurationElement(ConfigurationElementCollection collection, string isapiCgiPath)
        {
            ConfigurationElement e = null;
            ConfigurationElement singleIsapiCgi = null;
            string path;
            int i;

            for (i = 0; i < collection.Count; i++)
            {
                singleIsapiCgi = collection[i];

                path = singleIsapiCgi.GetAttributeValue("path").ToString();

                if (path.Equals(isapiCgiPath))
                {
                    break;
                }
            }

            if (i < collection.Count)
            {
                e = collection[i];
            }

            return e;
        }

        private VirtualDirectoryCollection GetVirtualDirectoryCollection()
        {
            VirtualDirectoryCollection virDirCol = null;
            Application defWeb;

            // Index 0 is taken as the site's root application, so directories are created and
            // looked up under the site root.
            defWeb = serverManager.Sites[DEF_WEB_SITE].Applications[0];                 // Get Default Web Site
            if (defWeb == null)
            {
                throw new System.ApplicationException("Exception in getting the Default Web Site");
            }

            virDirCol = defWeb.VirtualDirectories;                          // Get its VD collection

            return virDirCol;
        }
        /// <summary>
        /// Same scan as GetConfigurationElement, matching the "path" attribute against the alias,
        /// which the callers have already given a leading slash.
        /// </summary>
        private VirtualDirectory GetVirtualDirectory(VirtualDirectoryCollection virDirCol, string alias)
        {
            VirtualDirectory ret = null;
            VirtualDirectory singleVirDir = null;
            string path;
            int i;

            for (i = 0; i < virDirCol.Count; i++)
            {
                singleVirDir = virDirCol[i];

                path = singleVirDir.GetAttributeValue("path").ToString();

                if (path.Equals(alias))
                {
                    break;
                }
            }

            if (i < virDirCol.Count)
            {
                ret = virDirCol[i];
            }

            return ret;
        }
    }
}
