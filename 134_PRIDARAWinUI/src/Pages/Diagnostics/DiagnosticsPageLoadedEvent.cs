/*
 * Payload-free MediatR notification; handlers react only to its being published.
 */
using MediatR;

namespace PRIDARA.WinUI.Pages.Diagnostics;

internal record DiagnosticsPageLoadedEvent : INotification;
