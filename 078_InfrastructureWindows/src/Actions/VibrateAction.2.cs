/*
 * Routes the vibrate action's enable flag to Start when true and to Stop when false.
 */
using Application.Features.FMD.AbstractionLayer.Abstractions;

namespace Infrastructure.Windows.Actions
{
	internal class VibrateAction : IAction
	{
		public void Execute(bool Enable)
		{
			
			if (Enable)
			{
				Start();
			}
			else
			{
				Stop();
			}

		}
		private void Start() 
		{ 
		
		}
		private void Stop()
		{ 
		
		}


	}
}
