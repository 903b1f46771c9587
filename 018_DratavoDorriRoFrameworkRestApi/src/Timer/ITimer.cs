namespace Dratavo.DorriRo.Framework.RestApi.Timer
{
    using System;
    using System.Threading;

    /// <summary>
    /// Represents the timer interface.
    /// </summary>
    public interface ITimer : IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether is timer registered.
        /// </summary>
        bool IsRegistered { get; }

        /// <summary>
        /// Sets the <see cref="ITimer"/> timer.
        /// </summary>
        /// <param name="callback">The timer callback.</param>
        /// <param name="state">The timer state.</param>
        /// <param name="dueTime">The timer dueTime.</param>
        /// <param name="period">The timer epriod.</param>
        void RegisterTimer(TimerCallback callback, object state, long dueTime, long period);

        /// <summary>
        /// Changes start time and interval of timer.
        /// </summary>
        /// <param name="dueTime">The timer dueTime.</param>
        /// <param name="period">The timer epriod.</param>
        /// <returns>True if the timer was successfully updated; otherwise, false</returns>
        bool Change(long dueTime, long period);
    }
}
