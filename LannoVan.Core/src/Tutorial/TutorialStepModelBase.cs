/*
 * Base for tutorial steps exposing Skipped and Finished events, which code in the same assembly
 * raises through the internal Call methods.
 */
using System;

namespace LannoVan.Core.Tutorial
{
	public abstract class TutorialStepModelBase
	{
		public event EventHandler Skipped;
		public event EventHandler Finished;

		internal void CallSkipped(object sender, EventArgs args)
		{
			// The sender parameter is ignored; subscribers always receive this step as sender.
			this.Skipped?.Invoke(this, args);
		}

		internal void CallFinished(object sender, EventArgs args)
		{
			this.Finished?.Invoke(this, args);
		}
	}
}
