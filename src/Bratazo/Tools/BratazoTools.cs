/*
 * Declares the context interfaces that the firmware upgrade steps use to reach a host object. Each
 * one exposes Log plus only the settings and hooks that one step needs, such as the device
 * Address, a parsed Version, upload credentials or extraction paths. Several of them follow the
 * same pattern: a raw string read from the device goes to VersionFromString, and the parsed bytes
 * are then read back from Version, so that call comes first.
 */
using System;

namespace Bratazo.Tools
{
    /// <summary>
    /// Context for a step that reads the device version and asks the host to accept it through
    /// CheckVersion.
    /// </summary>
    interface IHttpCheckFirmwareVersionContext
    {
        void Log(string logMessage);

        void VersionFromString(string versionString);   // produces version form string read from device

        bool CheckVersion();

        string Address
        {
            get;
        }

        byte[] Version
        {
            get;
        }
    }

    interface IHttpVerifyFirmwareVersionContext
    {
        void Log(string logMessage);

        void VersionFromString(string versionString);   // produces version form string read from device

        bool VerifyVersion();

        string Address
        {
            get;
        }

        byte[] Version
        {
            get;
        }
    }

    /// <summary>
    /// Adds enable flags so the version and manufacturer checks can each be switched on or off; the
    /// manufacturer string is parsed by ManufacturerFromString and read back from Manufacturer.
    /// </summary>
    interface IHttpCheckFirmwareContext
    {
        void Log(string logMessage);

        bool VersionCheckEnabled
        {
            get;
        }

        void VersionFromString(string versionString);   // produces version form string read from device

        byte[] Version
        {
            get;
        }

        bool ManufacturerCheckEnabled
        {
            get;
        }

        void ManufacturerFromString(string manufacturerString);   // produces manufacturer id from string read from device

        byte[] Manufacturer 
        {
            get;
        }

        bool CheckVersion();

        string Address
        {
            get;
        }
    }

    interface IHttpResetContext
    {
        void Log(string logMessage);

        void VersionFromString(string versionString);   // produces version form string read from device

        bool VerifyVersion();

        string Address
        {
            get;
        }

        byte[] Version
        {
            get;
        }
    }

    interface IUploadFilesContext
    {
        void Log(string logMessage);

        string UploadPath
        {
            get;
        }

        string Address
        {
            get;
        }

        string Password
        {
            get;
        }
        byte[] Version
        {
            get;
        }

    }

    interface IExtractUpgradeFileContext
    {
        void Log(string logMessage);

        string UpgradeFile
        {
            get;
        }

        string UpgradePath
        {
            get;
        }

        string UploadPath
        {
            get;
        }
    }

    interface IWaitRestartContext
    {
        void Log(string logMessage);

        int WaitTime
        {
            get;
        }
    }




}
