/*
 * Declares a delegate that takes a string key, and a value struct holding a device entry's
 * identity, status, vendor and product IDs and class GUID.
 */
using System;
using System.Management;
using System.Security.Permissions;

namespace CommonLib.IO
{
    public delegate void Completed(string key);

    public struct PnPEntityInfo
    {
        public string PNPDeviceID;
        public string Name;
        public string Description;
        public string Service;
        public string Status;
        public UInt16 VendorID;
        public UInt16 ProductID;
        public Guid ClassGuid;
    }
}
