/*
 * Models a carried wood or stone block. Its kind and wood type choose the model it loads, travel
 * through two byte senders, and decide which pickup, place or throw sound plays as the block
 * changes parent. Both local setters and received values go through SetKind and SetWoodType, which
 * reload the model only on a real change. Accepts limits how many same-kind blocks may share a
 * parent. The two draw methods render the model slightly raised unless a Bandit holds it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Callbacks;
using Components;
using Contracts;
using Entities;
using Gameplay;
using Interop2;
using Layout;
using Profiles;
using Protocols;
using Rendering;
using Scripting;
using Statistics;
using Wagons2;
using Microsoft.Xna.Framework;
namespace Game.Terrain
{
	public class MaterialBlock : SceneObject, IStatisticsFilter, IShopReceiver, IEntityMover, IAnimatable, IUpdatable, IRenderVisitor, Statistics.IDrawable
	{
		public enum MaterialKind
		{
			Wood,
			Stone
		}

		/// <summary>
		/// Values are explicit because they travel as bytes; RefreshModel turns any undefined value
		/// into Light.
		/// </summary>
		public enum WoodType
		{
			Dark = 0,
			Light = 1,
			Cactus = 2,
			Pumpkin = 3,
			Crystal = 4,
			Kryptonite = 5,
			Coral1 = 6,
			Coral2 = 7
		}

		protected Sender KindSync;

		protected Sender WoodTypeSync;

		/// <summary>
		/// Selection info read at the block's position in Add; it keeps its previous value on
		/// frames without input.
		/// </summary>
		private Kind groundTile;

		private MaterialKind kind = MaterialKind.Wood;

		private WoodType woodType;

		protected AnimationData.Type ThrowAnimation;

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(KindSync, WoodTypeSync, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
		}

		[Browsable(false)]
		public Kind GroundTile
		{
			get
			{
				return groundTile;
			}
			private set
			{
				groundTile = value;
			}
		}

		public MaterialKind GetKind()
		{
			return kind;
		}

		public void SetKind(MaterialKind value)
		{
			if (kind != value)
			{
				kind = value;
				RefreshModel();
				// The sender is called only after a real change, so setting the current kind again
				// neither reloads the model nor calls it.
				KindSync.Remove(this);
			}
		}

		public WoodType ShouldUseAltStatus()
		{
			return woodType;
		}

		public void SetWoodType(WoodType value)
		{
			if (woodType != value)
			{
				woodType = value;
				RefreshModel();
				WoodTypeSync.Remove(this);
			}
		}

		/// <summary>
		/// Parameterless construction gives light wood, while the two-argument constructor defaults
		/// to dark.
		/// </summary>
		public MaterialBlock()
			: this(MaterialKind.Wood, WoodType.Light)
		{
		}

		public override void Initialize()
		{
			base.Initialize();
			WoodTypeSync = LqFactory.Create(Priority.Medium, delegate(Context context)
			{
				WoodType woodType = (context as MaterialBlock).woodType;
				return (byte)woodType;
			}, delegate(Context context, byte value)
			{
				(context as MaterialBlock).SetWoodType((WoodType)value);
			});
			KindSync = LqFactory.Create(Priority.Medium, delegate(Context context)
			{
				MaterialKind kind = (context as MaterialBlock).kind;
				return (byte)kind;
			}, delegate(Context context, byte value)
			{
				(context as MaterialBlock).SetKind((MaterialKind)value);
			});
		}

		public MaterialBlock(MaterialKind kind, WoodType woodType = WoodType.Dark)
			: base(false, Priority.Medium, Switch.On)
		{
			Selectable = true;
			this.woodType = woodType;
			this.kind = kind;
			RefreshModel();
		}

		public override void Add(FrameContext frame)
		{
			base.Add(frame);
			if (frame.Input != null)
			{
				GroundTile = frame.Input.GetSelectionInfo(WorldPosition);
			}
		}

		private void RefreshModel()
		{
			if (GetKind() == MaterialKind.Wood)
			{
				// Only wood types are checked: a received byte 9 becomes Light and loads
				// "Wood_Light", while a stone block loads "Iron_1" whatever its wood type.
				if (!Enum.IsDefined(typeof(WoodType), woodType))
				{
					woodType = WoodType.Light;
				}
				renderState = GetPrimaryService().LoadModel("Wood_" + woodType.ToString());
			}
			else
			{
				renderState = GetPrimaryService().LoadModel("Iron_1");
			}
		}

		protected override void OnParentChanged(IMovable movable)
		{
			base.OnParentChanged(movable);
			// A Worker as the moving object with a wagon as the current parent plays the kind's
			// pickup sound; the reverse pairing below plays the place sound. The early return
			// leaves the whole method, so the second check is not reached either.
			if (movable is Worker && !Removed && Parent is WagonBase)
			{
				// While ZoomLevel is above zero no sound plays and the method returns.
				if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 0f)
				{
					return;
				}
				Kind soundKind = SceneQueries.ResolveKind(movable, GetLayer());
				switch (kind)
				{
				case MaterialKind.Wood:
					GetTertiaryService().PlaySoundByName("sfx_wood_pickup", WorldPosition, soundKind);
					break;
				case MaterialKind.Stone:
					GetTertiaryService().PlaySoundByName("sfx_stone_pickup", WorldPosition, soundKind);
					break;
				}
			}
			if (movable is WagonBase && !Removed && Parent is Worker)
			{
				if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 0f)
				{
					return;
				}
				Kind soundKind2 = SceneQueries.ResolveKind(movable, GetLayer());
				switch (kind)
				{
				case MaterialKind.Wood:
					GetTertiaryService().PlaySoundByName("sfx_wood_place", WorldPosition, soundKind2);
					break;
				case MaterialKind.Stone:
					GetTertiaryService().PlaySoundByName("sfx_stone_place", WorldPosition, soundKind2);
					break;
				}
			}
		}

		protected override void OnParentAssigned(IMovable movable)
		{
			// Skipped when this block or its new parent has Removed set, or while ZoomLevel is above zero.
			if (Removed || (Parent is Context && (Parent as Context).Removed) || GameContext.GetCurrent().GetViewManager().ZoomLevel > 0f)
			{
				return;
			}
			// The sound kind here is resolved from the current parent, not from the movable
			// argument.
			Kind soundKind = SceneQueries.ResolveKind(Parent, GetLayer());
			switch (kind)
			{
			case MaterialKind.Wood:
				GetTertiaryService().PlaySoundByName("sfx_wood_pickup", WorldPosition, soundKind);
				break;
			case MaterialKind.Stone:
				GetTertiaryService().PlaySoundByName("sfx_stone_pickup", WorldPosition, soundKind);
				break;
			}
		}

		protected override void OnParentRemoved(IMovable movable)
		{
			// A null movable, or a removed block or parent, skips both the animation and the
			// sound.
			if (movable == null || Removed || (Parent is Context && (Parent as Context).Removed))
			{
				return;
			}
			// The throw animation plays even when ZoomLevel is nonzero; only the sound is gated.
			renderState.Play(ThrowAnimation);
			if (GameContext.GetCurrent().GetViewManager().ZoomLevel == 0f)
			{
				Kind soundKind = SceneQueries.ResolveKind(movable, GetLayer());
				switch (kind)
				{
				case MaterialKind.Wood:
					GetTertiaryService().PlaySoundByName("sfx_wood_throw", WorldPosition, soundKind);
					break;
				case MaterialKind.Stone:
					GetTertiaryService().PlaySoundByName("sfx_stone_throw", WorldPosition, soundKind);
					break;
				}
			}
		}

		private int GetStackCount()
		{
			if (Parent == null)
			{
				return 1;
			}
			// Counts same-kind blocks among the parent's MaterialBlock children, which includes
			// this block when it is one of them; a block without a parent counts as one.
			return ((Presentation.SceneNode)Parent).GetChildren<MaterialBlock>().Where(IsSameKind).Count();
		}

		/// <summary>
		/// Example: a wood block whose parent holds two wood blocks counts 2, so with limit 3
		/// another wood block is accepted and a stone one is not; at three wood blocks every offer
		/// is refused.
		/// </summary>
		public bool Accepts(SceneObject other, int limit)
		{
			if (GetStackCount() >= limit)
			{
				return false;
			}
			if (!(other is MaterialBlock))
			{
				return false;
			}
			return (other as MaterialBlock).GetKind() == GetKind();
		}

		public bool Rejects(SceneObject other, int limit)
		{
			// Returns exactly what Accepts returns for the same arguments.
			return Accepts(other, limit);
		}

		/// <summary>
		/// A block held by a worker draws in layer 10; any other in layer 8.
		/// </summary>
		public int GetRenderLayer()
		{
			if (!(Parent is Worker))
			{
				return 8;
			}
			return 10;
		}

		public void PlayOpenAnimation(FrameContext frame)
		{
			if (Parent is Bandit)
			{
				return;
			}
			// The translation is multiplied in before TransformMatrix, so the 0.08 lift is along
			// the block's local Z. The two draw methods differ only in the permission flag they
			// pass.
			renderState.Draw(Matrix.CreateTranslation(0f, 0f, 0.08f) * TransformMatrix, frame.Input2, Permissions.Combo139);
		}

		public void PlayCloseAnimation(FrameContext frame)
		{
			if (Parent is Bandit)
			{
				return;
			}
			renderState.Draw(Matrix.CreateTranslation(0f, 0f, 0.08f) * TransformMatrix, frame.Input2, Permissions.Combo72);
		}

		private bool IsSameKind(MaterialBlock other)
		{
			return other.GetKind() == GetKind();
		}
	}
}
