using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.AspNetCore.DataProtection.Repositories;

namespace Backend.Tests.Portals
{
    /// <summary>
    /// Keeps the data protection keys in memory instead of the account database.
    /// </summary>
    internal sealed class InMemoryXmlRepository : IXmlRepository
    {
        private readonly List<XElement> _elements = new List<XElement>();

        public IReadOnlyCollection<XElement> GetAllElements() => _elements.AsReadOnly();

        public void StoreElement(XElement element, string friendlyName) => _elements.Add(element);
    }
}
