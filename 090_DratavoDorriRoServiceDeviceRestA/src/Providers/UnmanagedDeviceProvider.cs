/*
 * Creates and looks up unmanaged device records through an injected data provider. Creation
 * validates the name, generates a prefixed GUID id, inserts the record, reads it back by id, and
 * maps it to a model. Lookup maps the first stored row for an id, or returns null.
 */
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Service.Contracts.Device;
using Microsoft.Data.SqlClient;
using System;
using System.Linq;
using Log = log4net;

namespace Dratavo.DorriRo.Service.Device.RestApi.Providers
{
  public class UnmanagedDeviceProvider : IUnmanagedDeviceProvider
  {
    public UnmanagedDeviceProvider(Dratavo.DorriRo.Service.Device.Database.Interface.IUnmanagedDeviceDataProvider unmanagedDeviceDataProvider)
    {
      this.UnmanagedDeviceDataProvider = unmanagedDeviceDataProvider;
    }

    private Dratavo.DorriRo.Service.Device.Database.Interface.IUnmanagedDeviceDataProvider UnmanagedDeviceDataProvider
    {
      get;
      set;
    }

    public const string DeviceIdPrepend = "UM-";
    private static readonly Log.ILog Log = log4net.LogManager.GetLogger(typeof(UnmanagedDeviceProvider));

    /// <summary>
    /// Ids are the UM- prefix plus a new GUID in default hyphenated form, 39 characters each,
    /// generated without a database round trip.
    /// </summary>
    private static string BuildDeviceId()
    {
      return DeviceIdPrepend + Guid.NewGuid().ToString();
    }

    public UnmanagedDeviceModel CreateUnmanagedDevice(UnmanagedDeviceModel unmanagedDeviceModel)
    {
      // A missing device name is rejected with InvalidInputException.
      Log.TraceBegin();

      if (unmanagedDeviceModel == null)
      {
        throw new ArgumentNullException("unmanagedDeviceModel");
      }

      // A name of exactly 100 characters is accepted and 101 is rejected; the null test must come
      // first because Length on null would throw.
      if(unmanagedDeviceModel.DeviceName == null || unmanagedDeviceModel.DeviceName.Length > 100 )
      {
        Log.Error("Invalid Input: Unmanaged device name has more than 100 characters.");
        throw new InvalidInputException();
      }

      UnmanagedDeviceModel managedDeviceModel;

      var unmanagedDevice = new Database.Interface.UnmanagedDeviceData
      {
        DeviceName = unmanagedDeviceModel.DeviceName
      };

      try
      {
        // The id is generated inside the try but before Insert, so the catch block can still log
        // it if the insert fails.
        unmanagedDevice.DeviceId = BuildDeviceId();

        UnmanagedDeviceDataProvider.Insert(unmanagedDevice);
        // The returned model is built from the row read back by id, not from the input.
        unmanagedDevice = UnmanagedDeviceDataProvider.GetByDeviceId(unmanagedDevice.DeviceId).FirstOrDefault();

        managedDeviceModel = new UnmanagedDeviceModel()
        {
          DeviceName = unmanagedDevice.DeviceName,
          DeviceId = unmanagedDevice.DeviceId,
        };
      }
      catch (SqlException ex)
      {
        Log.ErrorFormat("Failed to save managed device, id={0} name={1} exception={2}", unmanagedDevice.DeviceId, unmanagedDevice.DeviceName, ex.Message);
        // A bare throw rethrows the SqlException with its original stack trace after logging.
        throw;
      }

      Log.DebugFormat("Created unmanaged device, id={0} name={1}", managedDeviceModel.DeviceId, managedDeviceModel.DeviceName);
      Log.TraceEnd();
      return managedDeviceModel;
    }

    public UnmanagedDeviceModel GetUnmanagedDevice(string unmanagedDeviceId)
    {
      Log.TraceBegin();

      UnmanagedDeviceModel unmanagedDevice = null;

      // Only the first row for the id is used; an unknown id yields null instead of an exception.
      var unmanagedDeviceData = UnmanagedDeviceDataProvider.GetByDeviceId(unmanagedDeviceId).FirstOrDefault();

      if (unmanagedDeviceData != null)
      {
        unmanagedDevice = new UnmanagedDeviceModel()
        {
          DeviceId = unmanagedDeviceData.DeviceId,
          DeviceName = unmanagedDeviceData.DeviceName
        };
      }

      Log.TraceEnd();
      return unmanagedDevice;
    }
  }
} 
