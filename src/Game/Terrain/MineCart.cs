/*
 * Runs a cart back and forth between two track segments. UpdatePosition picks the axis of travel
 * from the segments' heights. Apply advances a progress value each frame and maps it through a
 * sigmoid to a point between the two ends. A four-value state records whether the cart rests at
 * the start, rests at the end, or is travelling. Each of start, end, state and progress has a
 * sender built in Initialize and pushed by Serialize, and the code calls Remove on the matching
 * sender after each change. A cart that has a parent is neither moved nor repositioned.
 */
using Callbacks;
using Components;
using Contracts;
using Interop2;
using Layout;
using Microsoft.Xna.Framework;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
using System;

namespace Game.Terrain
{
    public class MineCart : SceneObject, IMovement, IUpdatable, IAffected, IChildHost
    {
        /// <summary>
        /// Stopped means resting at the start and AtEnd means resting at the end. StartMoving acts
        /// only from these two states.
        /// </summary>
        private enum MineCartState
        {
            Stopped,
            AtEnd,
            MovingForward,
            MovingBack
        }

        private Sender startSender;

        private Sender endSender;

        private TrackSegment start;

        private TrackSegment end;

        private const float Speed = 2f;

        private Sender stateSender;

        private MineCart.MineCartState state;

        /// <summary>
        /// The path is extended by this amount at both ends: it runs from 1.5 units before start to
        /// 1.5 units past end.
        /// </summary>
        private const float Overhang = 1.5f;

        private Sender progressSender;

        /// <summary>
        /// New carts begin at -1. The sigmoid of -1 is about 0.0025, so a new cart sits just beyond
        /// the start point.
        /// </summary>
        private float progress;

        public override void Serialize(ref LqBuffer q)
        {
            q.PushAll(startSender, endSender, stateSender, progressSender, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Scripting.Layer Layer()
        {
            return Scripting.Layer.Front;
        }

        public override void Initialize()
        {
            base.Initialize();
            startSender = NetSerializers.CreateSender<TrackSegment>(Priority.High, (Context x) => ((MineCart)x).start, delegate (Context x, TrackSegment y)
            {
                ((MineCart)x).SetStart(y);
            }, new Func<int, Context>(((Context)this).FindById));
            endSender = NetSerializers.CreateSender<TrackSegment>(Priority.High, (Context x) => ((MineCart)x).end, delegate (Context x, TrackSegment y)
            {
                ((MineCart)x).SetEnd(y);
            }, new Func<int, Context>(((Context)this).FindById));
            progressSender = NetSerializers.CreateSender(Priority.High, (Context x) => ((MineCart)x).progress, delegate (Context x, float y)
            {
                ((MineCart)x).progress = y;
            }, (Func<bool>)(() => false));
            // The state travels as a byte and is cast back to the enum.
            stateSender = LqFactory.Create<byte>(Priority.High, (Context x) => (byte)((MineCart)x).state, delegate (Context x, byte y)
            {
                ((MineCart)x).state = (MineCart.MineCartState)y;
            });
        }

        private bool horizontal = true;

        public MineCart(TrackSegment q, TrackSegment r) : base(true, Priority.High, Switch.On)
        {
            renderState = GetPrimaryService().LoadModel("Cart");
            this.SetStart(q);
            this.SetEnd(r);
            progress = -1;
            state = MineCart.MineCartState.Stopped;
        }

        private void SetStart(TrackSegment q)
        {
            this.start = q;
            this.UpdatePosition();
        }

        private void SetEnd(TrackSegment q)
        {
            this.end = q;
            this.UpdatePosition();
        }

        public void StartMoving()
        {
            // Calls made while the cart is moving change nothing.
            if (this.state == MineCart.MineCartState.Stopped)
            {
                this.state = MineCart.MineCartState.MovingForward;
                this.stateSender.Remove(this);
                return;
            }
            if (this.state == MineCart.MineCartState.AtEnd)
            {
                this.state = MineCart.MineCartState.MovingBack;
                this.stateSender.Remove(this);
            }
        }

        public void UpdatePosition()
        {
            if (this.start == null || this.end == null)
            {
                return;
            }
            // If the segments differ by more than 0.1 in Y, the track is vertical: the cart turns
            // a quarter turn, X is pinned to the start, and Apply moves Y. Otherwise Y is pinned
            // and X moves. For example, Y values 2 and 2.05 count as horizontal.
            if (Math.Abs(this.start.WorldPosition.Y - this.end.WorldPosition.Y) > 0.1f)
            {
                this.rotation.Z = (float)Math.PI / 2f;
                this.horizontal = false;
                this.position.X = this.start.WorldPosition.X;
            }
            else
            {
                this.rotation.Z = 0f;
                this.horizontal = true;
                this.position.Y = this.start.WorldPosition.Y;
            }
            this.position.Z = 0f;
            this.InvalidateMatrix();
        }

        public void Apply(UpdateContext q)
        {
            if (this.Parent != null)
            {
                return;
            }
            // This works out to the elapsed seconds, so progress changes by one unit per second of
            // travel.
            float num = 2f * (float)q.Time.ElapsedGameTime.TotalSeconds / 2f;
            if (this.state == MineCart.MineCartState.MovingForward)
            {
                this.progress += num;
                this.progressSender.Remove(this);
            }
            else if (this.state == MineCart.MineCartState.MovingBack)
            {
                this.progress -= num;
                this.progressSender.Remove(this);
            }
            // The sigmoid reaches 0.999 at a progress of about 1.15 and 0.001 at about -1.15. A
            // full run therefore takes about 2.3 seconds, and a run forward from the initial -1
            // takes about 2.15.
            float num2 = this.Sigmoid(this.progress);
            if ((double)num2 >= 0.999)
            {
                // Reaching either limit only switches the state and returns. The cart keeps the
                // position last set in the travel branch.
                if (this.state != MineCart.MineCartState.AtEnd)
                {
                    this.state = MineCart.MineCartState.AtEnd;
                    this.stateSender.Remove(this);
                    return;
                }
            }
            else if ((double)num2 <= 0.001)
            {
                if (this.state != MineCart.MineCartState.Stopped)
                {
                    this.state = MineCart.MineCartState.Stopped;
                    this.stateSender.Remove(this);
                    return;
                }
            }
            else
            {
                if (this.horizontal)
                {
                    // A linear blend between the extended ends. For example, start X 0, end X 4
                    // and num2 0.5 give -1.5·0.5 + 5.5·0.5 = 2.
                    this.position.X = (this.start.WorldPosition.X - 1.5f) * (1f - num2) + (this.end.WorldPosition.X + 1.5f) * num2;
                }
                else
                {
                    this.position.Y = (this.start.WorldPosition.Y - 1.5f) * (1f - num2) + (this.end.WorldPosition.Y + 1.5f) * num2;
                }
                // Both notifiers are called, whichever axis actually moved.
                this.xNotifier.Remove(this);
                this.yNotifier.Remove(this);
                this.InvalidateMatrix();
            }
        }

        private float Sigmoid(float q)
        {
            // The factor 6 makes a progress between about -1 and 1 cover nearly the whole 0-to-1
            // range.
            return 1f / (1f + (float)Math.Exp((double)(-q * 6f)));
        }

        public override void Add(FrameContext q)
        {
            if (this.Parent != null)
            {
                return;
            }
            base.Add(q);
            this.UpdatePosition();
            // Recomputes from the stored progress the same position Apply would produce, after
            // UpdatePosition has chosen the axis.
            float num = this.Sigmoid(this.progress);
            if (this.horizontal)
            {
                this.position.X = (this.start.WorldPosition.X - 1.5f) * (1f - num) + (this.end.WorldPosition.X + 1.5f) * num;
            }
            else
            {
                this.position.Y = (this.start.WorldPosition.Y - 1.5f) * (1f - num) + (this.end.WorldPosition.Y + 1.5f) * num;
            }
            this.InvalidateMatrix();
        }

        public override void Stop()
        {
            base.Stop();
            float num = 0f;
            // Stacks the children along Z, restarting at the current child's height once the
            // running total passes 0.2. With children 0.15 high, the first sits at 0 and the
            // second at 0.15. The total of 0.3 then resets to 0.15, so every later child also sits
            // at 0.15.
            foreach (SceneObject current in this.GetChildren<SceneObject>())
            {
                current.RenderState.Play(AnimationData.Type.IdleCart);
                current.Position2 = new Vector3(0f, 0f, num);
                num += current.RenderState.GetHeight();
                if (num > 0.2f)
                {
                    num = current.RenderState.GetHeight();
                }
            }
        }
    }
}
