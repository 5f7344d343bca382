/*
 * Hidden block with the Target_1 model that exposes an activation event. Handlers are added and
 * removed through lock-free compare-exchange loops. The event is raised with this block each time
 * SetEnabled runs, after the base call. Remove draws only when a render state exists.
 */
using GameEngine;
using Callbacks;
using Statistics;
using Scripting;
using Interop2;
using Components;
using Microsoft.Xna.Framework;
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Game.Terrain
{
	public class TargetBlock : Components.SceneObject
	{
		public override void Serialize(ref Callbacks.LqBuffer q) {
			q.PushAll(this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, Slot);
		}

		[SpecialName]
		public void AddActivated(TargetBlock.ActivationHandler q) {
			TargetBlock.ActivationHandler handler = this.activated;
			TargetBlock.ActivationHandler previous;
			// Each pass combines the handler with the last value read, then swaps only if the
			// field still holds that value. If another thread changed it in between, the loop
			// retries, so no concurrent add is lost.
			do {
				previous = handler;
				TargetBlock.ActivationHandler value = (TargetBlock.ActivationHandler)Delegate.Combine(previous, q);
				handler = Interlocked.CompareExchange<TargetBlock.ActivationHandler>(ref this.activated, value, previous);
			}
			while (handler != previous);
		}

		[SpecialName]
		public void RemoveActivated(TargetBlock.ActivationHandler q) {
			TargetBlock.ActivationHandler handler = this.activated;
			TargetBlock.ActivationHandler previous;
			do {
				previous = handler;
				// If q is not in the list, the value stays the same; removing the last handler
				// leaves null.
				TargetBlock.ActivationHandler value = (TargetBlock.ActivationHandler)Delegate.Remove(previous, q);
				handler = Interlocked.CompareExchange<TargetBlock.ActivationHandler>(ref this.activated, value, previous);
			}
			while (handler != previous);
		}

		public override void SetEnabled(bool q) {
			base.SetEnabled(q);
			// Reading the field into a local once means a removal between the null check and the
			// call cannot leave a null delegate to invoke.
			TargetBlock.ActivationHandler handler = this.activated;
			if (handler != null) {
				// The event fires for both true and false.
				handler(this);
			}
		}

		public TargetBlock()
			: base(false, Callbacks.Priority.High, Scripting.Switch.On) {
			this.renderState = this.GetPrimaryService().LoadModel("Target_1");
			this.Hidden = true;
		}

		public override void Remove(FrameContext q) {
			if (this.renderState != null) {
				base.Remove(q);
			}
		}

		private TargetBlock.ActivationHandler activated;

		public delegate void ActivationHandler(TargetBlock p0);
	}
}
