/*
 * Sets the typed Body of a UnifiedMessage<T> when only the body's runtime Type is known. One
 * ContentAssigner is built by reflection for each RequestBody subclass and looked up by that type.
 * GetByType builds the table on first use if it is empty.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Helpers
{
    public class ContentAssigner<T> : IContentAssigner where T : RequestBody
    {
        /// <summary>
        /// If unifiedMessage is not a UnifiedMessage&lt;T&gt;, the member access throws
        /// NullReferenceException; if body is not a T, Body is set to null.
        /// </summary>
        public void AssignContent(object unifiedMessage, object body)
        {
            (unifiedMessage as UnifiedMessage<T>).Body = body as T;
        }
    }

    public static class UnifiedMessageAssigner
    {
        private static ConcurrentDictionary<Type, IContentAssigner> _contentAssignerByType = new ConcurrentDictionary<Type, IContentAssigner>();

        public static bool GetByType(Type type, out IContentAssigner contentAssigner)
        {
            if (!_contentAssignerByType.Any())
            {
                RegisterAssigners();
            }
            return _contentAssignerByType.TryGetValue(type, out contentAssigner);
        }

        public static void RegisterAssigners()
        {
            var contentAssignerByType = new ConcurrentDictionary<Type, IContentAssigner>();
            // Only RequestBody subclasses declared in RequestBody's own assembly are scanned, so
            // types from other assemblies get no assigner.
            var requestTypes = typeof(RequestBody).Assembly.GetTypes().Where(type => type.IsClass && type.IsSubclassOf(typeof(RequestBody)));
            foreach (var requestType in requestTypes)
            {
                var assignerType = typeof(ContentAssigner<>).MakeGenericType(requestType);
                var contentAssigner = Activator.CreateInstance(assignerType) as IContentAssigner;
                contentAssignerByType.TryAdd(requestType, contentAssigner);
            }
            // The table is built locally and then swapped in, so GetByType sees either the old
            // table or the complete new one.
            _contentAssignerByType = contentAssignerByType;
        }
    }
}
