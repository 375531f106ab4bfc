/*
 * Exposes the cached payment devices to the POS as Device objects that hold only an ID and a name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils;

namespace StandalonePOS
{
    public class Device
    {
        public int PaymentDeviceID { get; set; }
        public string Name { get; set; }
    }

    public class Devices
    {
        /// <summary>
        /// Returns an empty list when the cache is null or empty. Otherwise it maps every cached
        /// device in cache order, and any failure is wrapped with a load message.
        /// </summary>
        public static List<Device> LoadAll()
        {
            List<Device> lList = new List<Device>();

            try
            {
                List<SdlPaymentDevices> lDevices = SdlUtils.SdlCache.PaymentDevices;
                if (lDevices != null && lDevices.Count > 0)
                {
                    lList = lDevices.Select(T => mapToClass(T))
                                .ToList();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not Load Devices", ex);
            }

            return lList;
        }

        private static Device mapToClass(SdlPaymentDevices pDevice)
        {
            return new Device()
            {
                PaymentDeviceID = pDevice.PaymentDeviceID,
                Name = pDevice.Name
            };
        }
    }
}
