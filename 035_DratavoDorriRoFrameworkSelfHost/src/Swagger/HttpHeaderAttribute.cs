using System;

namespace Dratavo.DorriRo.Framework.SelfHost.Swagger
{
    /// <summary>
    /// Documents a request header that an action reads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
    public sealed class HttpHeaderAttribute : Attribute
    {
        public string Name { get; set; }

        public bool Required { get; set; }

        public string ValidWithFeatureToggleId { get; set; }

        public string Description { get; set; }
    }
}
