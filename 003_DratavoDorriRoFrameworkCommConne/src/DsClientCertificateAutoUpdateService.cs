/*
 * Runs a hosted background loop that checks a DS client certificate and asks the certificate
 * provider to renew it when the stored record is missing, the certificate cannot be loaded, has
 * expired, falls within the configured number of days of expiring, or fails its connection test.
 * Each pass first consults the provider's version check, then reads the expiration bound from a
 * settings row (falling back to 90 days), then compares the stored record and the loaded
 * certificate against that bound. After a renewal the new certificate is tested, and the result
 * only reaches the log. An exception thrown by a pass is logged, and the next pass then starts
 * after 30 minutes instead of 24 hours.
 */
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;

namespace Dratavo.DorriRo.Framework.CommConnections.DsClient
{
  public class DsClientCertificateAutoUpdateService : BackgroundService
  {
    private readonly ILogger<DsClientCertificateAutoUpdateService> _logger;
    private readonly ISettingsDataProvider _settingsDataProvider;
    private readonly IDsClientCertificateDataProvider _dsClientCertificateDataProvider;
    private readonly IDsClientCertificateProvider _dsClientCertificateProvider;

    /// <summary>
    /// Delay after a pass that completes without throwing, whether or not a renewal happened.
    /// </summary>
    private const int NextCheckInterval = 24; // Hours
    /// <summary>
    /// Shorter retry delay, used only after a pass throws.
    /// </summary>
    private const int NextUpdateAttemptInterval = 30; // Minutes
    private const int DefaultExpirationBoundDays = 90;
    /// <summary>
    /// Settings key whose Data must parse as an integer day count, or else
    /// DefaultExpirationBoundDays applies.
    /// </summary>
    private const string ExpirationBoundSettingName = "DsClientCertUpdate";
    private const string CertificateDisplayName = "DS client certificate";

    public DsClientCertificateAutoUpdateService(ILogger<DsClientCertificateAutoUpdateService> logger,
        ISettingsDataProvider settingsDataProvider,
        IDsClientCertificateDataProvider dsClientCertificateDataProvider,
        IDsClientCertificateProvider dsClientCertificateProvider)
    {
      _logger = logger;
      _settingsDataProvider = settingsDataProvider;
      _dsClientCertificateDataProvider = dsClientCertificateDataProvider;
      _dsClientCertificateProvider = dsClientCertificateProvider;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
      // Cancellation during either delay throws TaskCanceledException, which is swallowed so that
      // this condition sees the cancelled token and the loop ends.
      while (!stoppingToken.IsCancellationRequested)
      {
        try
        {
          await UpdateDsClientCertificateAsync(stoppingToken);
          await Task.Delay(TimeSpan.FromHours(NextCheckInterval), stoppingToken);
        }
        catch (TaskCanceledException)
        {
          // Ignore
        }
        catch (Exception exception)
        {
          _logger.LogError(exception, "Failed to update {Cert}", CertificateDisplayName);
          await Task.Delay(TimeSpan.FromMinutes(NextUpdateAttemptInterval), stoppingToken);
        }
      }
    }

    private async Task UpdateDsClientCertificateAsync(CancellationToken cancellationToken)
    {
      if (!IsMobiControlVersionSupported())
      {
        return;
      }

      var expirationInDays = GetExpirationBoundDays();

      _logger.LogInformation("Checking {Cert}, expiration bound set to {Days} days",
          CertificateDisplayName, expirationInDays);

      // Also returns true when auto update is switched off, so a record with the flag cleared is
      // never renewed here.
      if (await IsCertificateUpToDate(expirationInDays))
      {
        return;
      }

      _logger.LogInformation("Updating {Cert}", CertificateDisplayName);

      var certificateData = await _dsClientCertificateProvider.UpdateCertificate(true, cancellationToken);

      // A null result counts as nothing renewed and skips the connection test.
      if (certificateData != null)
      {
        _logger.LogInformation("{Cert} updated. Expiration date: {Date}", CertificateDisplayName,
            certificateData.Expires);

        // The test result is discarded here, so a failing new certificate shows up only in the
        // log.
        await TestCertificate(certificateData);
      }
    }

    private bool IsMobiControlVersionSupported()
    {
      return _dsClientCertificateProvider.CheckMobiControlVersion(true);
    }

    private int GetExpirationBoundDays()
    {
      try
      {
        var expirationBoundSetting = _settingsDataProvider.Get(ExpirationBoundSettingName);
        // A missing row or non-numeric Data falls through to the default; for example, Data "30"
        // gives 30 and "abc" gives 90.
        if (expirationBoundSetting != null && int.TryParse(expirationBoundSetting.Data, out var days))
        {
          return days;
        }
      }
      catch (Exception exception)
      {
        _logger.LogInformation(exception, "Failed to get certificate expiration bound from DB ('{Name}')",
            ExpirationBoundSettingName);
      }

      return DefaultExpirationBoundDays;
    }

    private async Task<bool> IsCertificateUpToDate(int expirationInDays)
    {
      try
      {
        // Uses CancellationToken.None, so a shutdown request cannot interrupt this read.
        var certificateData = await _dsClientCertificateDataProvider.GetMobiControlClientCertificate(CancellationToken.None);
        if (certificateData == null)
        {
          _logger.LogWarning("{Cert} not found in DB", CertificateDisplayName);
          return false;
        }

        if (!certificateData.AutoUpdate)
        {
          _logger.LogInformation("{Cert} auto update is OFF", CertificateDisplayName);
          return true;
        }

        X509Certificate2? certificate;

        // A failure to load the certificate is caught here so that it is logged with its own
        // message, and it counts as needing renewal.
        try
        {
          certificate = await _dsClientCertificateProvider.GetCertificate(CancellationToken.None);

          if (certificate == null)
          {
            _logger.LogWarning("{Cert} not found in DB", CertificateDisplayName);
            return false;
          }
        }
        catch (Exception exception)
        {
          _logger.LogError(exception, "Failed to get {Cert}", CertificateDisplayName);
          return false;
        }
        var notAfter = certificate.NotAfter;
        // X509Certificate2.NotAfter is expressed in local time, so local Now keeps the comparison
        // consistent.
        var now = DateTime.Now;

        // With a 90-day bound and NotAfter 40 days ahead, 40 < 90, so the method returns false and
        // a renewal follows; with NotAfter 120 days ahead this check passes and the stored record
        // is then tested.
        if (notAfter < now.AddDays(expirationInDays))
        {
          if (notAfter < now)
          {
            _logger.LogError("{Cert} expired", CertificateDisplayName);
            return false;
          }

          _logger.LogWarning("{Cert} expires in {Days} days", CertificateDisplayName, (notAfter - now).TotalDays);
          return false;
        }

        _logger.LogInformation("{Cert} is up-to-date", CertificateDisplayName);
        // An unexpired certificate that fails its connection test still returns false, which
        // triggers a renewal.
        return await TestCertificate(certificateData);
      }
      catch (Exception exception)
      {
        _logger.LogError(exception, "{Cert} test failed", CertificateDisplayName);
      }

      return false;
    }

    private async Task<bool> TestCertificate(DsClientCertificateDetailsData certificateData)
    {
      try
      {
        // An empty result counts as success; otherwise the returned entries are joined into the
        // error log as the DS instances that could not be reached.
        var result = (await _dsClientCertificateProvider.TestCertificate(certificateData)).ToArray();

        if (result.Length <= 0)
        {
          _logger.LogInformation("{Cert} tested successfully", CertificateDisplayName);
          return true;
        }

        _logger.LogError("{Cert} test: failed to connect to DS instance(s): {List}", CertificateDisplayName,
            string.Join(", ", result));
      }
      catch (Exception exception)
      {
        _logger.LogError(exception, "{Cert} test failed", CertificateDisplayName);
      }

      return false;
    }
  }
}
