/*
 * Looks up a ContentAssigner for each RequestBody subclass, building the table by reflection when
 * a lookup finds it empty. RegisterAssigners scans RequestBody's own assembly for classes deriving
 * from it and creates one ContentAssigner<bodyType> for each.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Helpers;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

public static class UnifiedMessageAssigner
{
    private static ConcurrentDictionary<Type, IContentAssigner> contentAssigners =
        new ConcurrentDictionary<Type, IContentAssigner>();

    public static bool GetByType(Type type, out IContentAssigner contentAssigner)
    {
        // Registration runs only while the table is empty; after that, lookups use the table built
        // from that one assembly.
        if (!contentAssigners.Any())
        {
            RegisterAssigners();
        }

        return contentAssigners.TryGetValue(type, out contentAssigner);
    }

    public static void RegisterAssigners()
    {
        // Fills a new dictionary and then swaps it in, so no caller reads it half filled.
        var assigners = new ConcurrentDictionary<Type, IContentAssigner>();
        var bodyTypes = typeof(RequestBody).Assembly.GetTypes()
            .Where(type => type.IsClass && type.IsSubclassOf(typeof(RequestBody)));
        foreach (var bodyType in bodyTypes)
        {
            var assigner = Activator.CreateInstance(
                typeof(ContentAssigner<>).MakeGenericType(bodyType)) as IContentAssigner;
            // Each type appears once in the assembly scan, so TryAdd never meets a duplicate key
            // here.
            assigners.TryAdd(bodyType, assigner);
        }
        contentAssigners = assigners;
    }
}
