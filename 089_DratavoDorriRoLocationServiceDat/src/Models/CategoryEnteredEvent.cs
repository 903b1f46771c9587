/*
 * Category entry event with no fields beyond its base; its EqualityContract override makes records
 * compare by this type.
 */
using System;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Base;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models;

public record CategoryEnteredEvent : BaseCategoryEvent {
    protected override Type EqualityContract => typeof(CategoryEnteredEvent);
}
