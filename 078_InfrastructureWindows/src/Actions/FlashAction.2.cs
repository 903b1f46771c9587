/*
 * Forwards the flash enable flag as a SendFlashActionCommand through the injected MediatR sender.
 */
using Application.Core.XWinTrayBus;
using Application.Features.FMD.AbstractionLayer.Abstractions;
using MediatR;
using System;

namespace Infrastructure.Windows.Actions
{
	internal class FlashAction : IAction
	{
		private readonly ISender _sender;

		public FlashAction(ISender sender)
		{
			_sender = sender;
		}

		/// <summary>
		/// Not awaitable, so callers continue once the send starts.
		/// </summary>
		public async void Execute(bool Enable)
		{
			await _sender.Send( new SendFlashActionCommand(Enable));
		}
	}
}
