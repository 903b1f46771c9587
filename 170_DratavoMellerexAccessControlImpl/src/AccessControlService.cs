/*
 * Decides whether a user may use a chat feature, and whether a user may use a support queue, by
 * asking an optional external access control service. Each CheckAccess overload starts the
 * permission check and the feature-state check together, awaits both, and puts the two answers
 * into one AccessControlResult. The external service sits behind a Lazy, so it is resolved on the
 * first call to Value and not in the constructor. When Value is null, the permission and feature
 * checks return true, but the support queue check returns false.
 */
namespace Dratavo.DorriRo.LiveSupport.AccessControl.Implementation;

using System;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;

public class AccessControlService : IAccessControlService
{
    /// <summary>
    /// Comes from the singleton Lazy registered in DependencyInjectionExtension, whose factory
    /// calls GetService and so can yield null.
    /// </summary>
    private readonly Lazy<IExternalAccessControlService> _externalAccessContolService;

    public AccessControlService(Lazy<IExternalAccessControlService> externalAccessContolService)
    {
        this._externalAccessContolService = externalAccessContolService;
    }

    public async Task<AccessControlResult> CheckAccess(CommonUserEntity user, string chatFeature)
    {
        var hasPermissionTask = this.VerifyPermissionAsync(user, chatFeature);
        var featureEnabledTask = this.VerifyFeatureStateAsync(chatFeature);

        // If either task faults, this await throws and no result is built; reading Result
        // afterwards does not block because both tasks have finished.
        await Task.WhenAll(hasPermissionTask, featureEnabledTask);

        return new AccessControlResult
        {
            HasPermission = hasPermissionTask.Result,
            IsFeatureEnabled = featureEnabledTask.Result
        };
    }

    public async Task<AccessControlResult> CheckAccess(Guid userId, string chatFeature)
    {
        var hasPermissionTask = this.VerifyPermissionAsync(userId, chatFeature);
        var featureEnabledTask = this.VerifyFeatureStateAsync(chatFeature);

        await Task.WhenAll(hasPermissionTask, featureEnabledTask);

        return new AccessControlResult
        {
            HasPermission = hasPermissionTask.Result,
            IsFeatureEnabled = featureEnabledTask.Result
        };
    }

    public async Task<bool> CheckSupportQueueAccess(CommonUserEntity user, int queueId)
    {
        // With no external service this returns false, the opposite of the permission and feature
        // checks below.
        return this._externalAccessContolService.Value is not null && await this._externalAccessContolService.Value.IsSupportQueueAllowed(user, queueId);
    }
    
    // Helper methods for verifying feature state and permission

    private async Task<bool> VerifyPermissionAsync(CommonUserEntity user, string chatFeature)
    {
        // The || short-circuits, so a null service returns true without any call.
        return this._externalAccessContolService.Value == null || await this._externalAccessContolService.Value.IsAllowed(user, chatFeature);
    }

    private async Task<bool> VerifyPermissionAsync(Guid userId, string chatFeature)
    {
        return this._externalAccessContolService.Value == null || await this._externalAccessContolService.Value.IsAllowed(userId, chatFeature);
    }

    private async Task<bool> VerifyFeatureStateAsync(string chatFeature)
    {
        return this._externalAccessContolService.Value == null || await this._externalAccessContolService.Value.IsFeatureEnabled(chatFeature);
    }
}
