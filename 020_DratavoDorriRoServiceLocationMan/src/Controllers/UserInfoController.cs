/*
 * A generic base controller for BaseModel entities that turns the CreatedBy and ModifiedBy ids on
 * entities into user info records. GetAllUserInfo fetches those records in one batched provider
 * call, and FindUserInfoByUserId then picks one id's display string from that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;
using Dratavo.DorriRo.Service.UserInfo.Database.Interface;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Controllers;

public class UserInfoController<T> : BaseController where T : BaseModel
{
    #region Constructor
    /// <summary>
    /// A null provider throws, and the message names the interface type that could not be resolved.
    /// </summary>
    public UserInfoController(IUserInfoDataProvider userInfoDataProvider)
    {
        _userInfoDataProvider = userInfoDataProvider
                                ?? throw new ArgumentNullException(nameof(userInfoDataProvider),
                                    $"Type {typeof(IUserInfoDataProvider)} can't be resolved.");
        Log.Debug("User Info Controller Initialized");
    }
    #endregion

    #region Protected Methods

    protected IList<UserInfoData> GetAllUserInfo(IEnumerable<T> entities)
    {
        // The set removes duplicates, so an id that appears on many entities is requested only
        // once.
        HashSet<Guid> userIds = [];
        foreach (T entity in entities)
        {
            if (entity.CreatedBy != null)
            {
                userIds.Add(entity.CreatedBy.Value);
            }

            if (entity.ModifiedBy != null)
            {
                userIds.Add(entity.ModifiedBy.Value);
            }
        }

        // With no ids, an empty list is returned and the provider is never called. Otherwise, one
        // call returns the records, which are copied into a new list.
        return userIds.Count > 0 ? [.. _userInfoDataProvider.Get([.. userIds])] : [];
    }

    protected static string? FindUserInfoByUserId(Guid? id, IEnumerable<UserInfoData> userInfoList)
    {
        // The first matching entry wins, and its Email is returned, or its UserName when Email is
        // null. The result is null when no entry matches.
        var userData = userInfoList.FirstOrDefault(item => item.UserId == id);
        return userData?.Email ?? userData?.UserName;
    }

    #endregion
    
    #region Member Variables

    readonly IUserInfoDataProvider _userInfoDataProvider;

    #endregion
}
