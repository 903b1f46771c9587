using Prism.Events;
using Dratavo.DorriRo.Utility.Admin.Framework.Data;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Events;

/// <summary>Published with the page name when the user navigates to a page.</summary>
public class NavigateToEvent : PubSubEvent<string> { }

/// <summary>Published with the current page's validity after its input was validated.</summary>
public class ValidationParameterEvent : PubSubEvent<bool> { }

/// <summary>Published when the user changed an input on a page.</summary>
public class InputChangeEvent : PubSubEvent<bool> { }

/// <summary>Published after Apply saved the configuration, so pages reload their values.</summary>
public class ModelReloadedEvent : PubSubEvent<bool> { }

/// <summary>Published when the shell window closes.</summary>
public class OnApplicationCloseEvent : PubSubEvent<bool> { }

/// <summary>Published by a service monitor whenever the service's state changes.</summary>
public class ServiceStateChangedEvent : PubSubEvent<ServiceStatusEvent> { }

/// <summary>Published by a service monitor when a requested start, stop or restart has ended.</summary>
public class ServiceStateChangeCompletedEvent : PubSubEvent<ServiceStatusEvent> { }
