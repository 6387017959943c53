/*
 * Declares the add-in host contract and static delegate fields for application startup, shutdown
 * and toggling the host frame; each field is null until some code assigns it.
 */
using System;
using Autodesk.SmartMonkey.Service.Impl;

namespace Autodesk.SmartMonkey.Service.Interface
{
    public static class AddonEventManager
    {
        public delegate void AddonEvent(object sender, EventArgs args);

        public static AddonEvent ApplicationInitializing;
        public static AddonEvent ApplicationClosing;
        public static AddonEvent ToggleHostFrame;
    }
    public interface IAddonService
    {
        string ProductName { get; }
        void Bootstrap(string productName);
        void Shutdown();
        void LogWarn(object obj, string errMsg, Exception ex = null);
        bool IsAppSettingEnabled(string key);
    }
}
