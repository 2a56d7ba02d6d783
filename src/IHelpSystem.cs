/*
 * Declares how help is opened by URL or searched, online or offline, how the local help path is
 * changed, and how offline help is downloaded.
 */
using System;
using System.Windows.Forms;

namespace CLRTools
{
    public interface IHelpSystem
    {
        bool OpenHelpUrl(String aUrl, Boolean aOnline, Boolean aAddin, Control aParentCtrl);

        void SearchHelp(String aSearchString, Boolean aOnline);

        void UpdateBaseUrl(string sLocalHelpPath);

        void OpenOfflineHelpDownloadUrl();
    }
}
