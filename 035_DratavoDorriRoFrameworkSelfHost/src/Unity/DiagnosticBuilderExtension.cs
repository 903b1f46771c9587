using System;
using System.Collections.Generic;
using System.Diagnostics;
using log4net;
using Unity.Builder;
using Unity.Extension;
using Unity.Strategies;

namespace Dratavo.DorriRo.Framework.SelfHost.Unity
{
    /// <summary>
    /// Logs each object the container builds and how long building it took.
    /// </summary>
    public class DiagnosticBuilderExtension : UnityContainerExtension
    {
        protected override void Initialize()
        {
            Context.Strategies.Add(new DiagnosticBuilderStrategy(), UnityBuildStage.Setup);
        }

        private class DiagnosticBuilderStrategy : BuilderStrategy
        {
            private static readonly ILog Log = LogManager.GetLogger(typeof(DiagnosticBuilderExtension));

            [ThreadStatic]
            private static Stack<Stopwatch> s_builds;

            public override void PreBuildUp(ref BuilderContext context)
            {
                (s_builds ??= new Stack<Stopwatch>()).Push(Stopwatch.StartNew());
            }

            public override void PostBuildUp(ref BuilderContext context)
            {
                var elapsed = s_builds?.Count > 0 ? s_builds.Pop().ElapsedMilliseconds : 0;
                Log.DebugFormat("Built {0} '{1}' in {2} ms", context.Type, context.Name, elapsed);
            }
        }
    }
}
