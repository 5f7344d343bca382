/*
 * Defines a train engine shop item and a linkable variant of it. Locomotive loads its model and a
 * description label for its kind in ApplyTerrain, and attaches that label in OnAttached. On every
 * frame, Add fades the label in or out and makes the engine follow the animation track of the
 * worker carrying it. LinkedLocomotive adds a synced link flag: an unlinked engine is pinned and
 * cannot be selected, and its sender is serialized ahead of the inherited sync fields.
 */
using Callbacks;
using Components;
using Contracts;
using Effects;
using Gameplay;
using Interop2;
using Microsoft.Xna.Framework;
using Presentation;
using Profiles;
using Protocols;
using Screens;
using Scripting;
using Support;
using Wagons2;

namespace Wagons
{
  public class Locomotive : ShopItem
  {
    /// <summary>
    /// When true, the engine is solid and FindSelectableRoot returns null.
    /// </summary>
    public bool Halted;
    
    private MessageLabel descriptionLabel;
    
    
    public override void Serialize(ref LqBuffer buffer)
    {
      buffer.PushAll(OwnerSync, 
        SlotSync, 
        QuantitySync, 
        PlacedSync, 
        PositionXMotion, 
        PositionYMotion, 
        VelocityXMotion, 
        VelocityYMotion, 
        StateMotion, updateQueue, 
        xNotifier, 
        yNotifier, 
        zNotifier, 
        worldNotifier, 
        parentNotifier, 
        (Sender)Slots);
    }
    public override bool IsSolid
    {
      get { return (Halted); }
    }
    /// <summary>
    /// The label starts empty and fading out; ApplyTerrain appends its text later.
    /// </summary>
    public Locomotive(StandScreen screen, Kind kind) : base(new Shape((1.6f), (0.9f), 0f, 0f), screen, 4)
    {
      descriptionLabel = LabelFactory.CreateEmptyMessage("");
      descriptionLabel.BeginFadeOut();
      ((SceneObject)this).SetLayer(kind);
    }
    /// <summary>
    /// The label may be null here, and every later use checks for that.
    /// </summary>
    protected Locomotive(StandScreen screen, Kind kind, MessageLabel label, Shape shape) : base(shape, screen, 4)
    {
      descriptionLabel = label;
      descriptionLabel?.BeginFadeOut();
      ((SceneObject)this).SetLayer(kind);
    }
    protected override void ApplyTerrain()
    {
      base.ApplyTerrain();
      // Option0 (no engine kind) gets no model and no description text.
      if (((SceneObject)this).GetLayer() != Kind.Option0)
      {
        renderState = ((SceneObject)this).GetPrimaryService().LoadModel(Wagons2.Train.GetTrainName(((SceneObject)this).GetLayer()));
        // Any kind not matched below keeps the normal description.
        Strings.Instance description = Strings.Instance.NormalTrainEngineDescription;
        // Index 4 is the default; only Option8 and Option6 reset it to 0 below.
        SetIndex(4);
        switch (((SceneObject)this).GetLayer())
        {
          case Kind.Option2:
          {
            description = Strings.Instance.DesertTrainEngineDescription;
          } break;
          case Kind.Option3:
          {
            description = Strings.Instance.WinterTrainEngineDescription;
          } break;
          case Kind.Option4:
          {
            description = Strings.Instance.LavaTrainEngineDescription;
          } break;
          case Kind.Option5:
          {
            description = Strings.Instance.SpaceTrainEngineDescription;
          } break;
          case Kind.Option7:
          {
            description = Strings.Instance.MarsTrainEngineDescription;
          } break;
          case Kind.Option8:
          {
            description = Strings.Instance.CreditsTrainEngineDescription;
            SetIndex(0);
          } break;
          case Kind.Option6:
          {
            description = Strings.Instance.UnderwaterTrainEngineDescirption;
            SetIndex(0);
          } break;
        }

        MessageLabel label = descriptionLabel;
        if (label != null)
        {
          // The text is appended to whatever the label already holds.
          label.AppendText(Strings.GetText(description));
        }
      }
    }
    /// <summary>
    /// The label is attached here, once the engine is attached to the manager, so it moves with the engine node.
    /// </summary>
    protected override void OnAttached()
    {
      base.OnAttached();
      if (descriptionLabel != null)
      {
        ((SceneNode)this).Attach((FadeTransition)descriptionLabel);
      }
    }
    public override bool CanInteractWith(Worker worker, SceneObject target)
    {
      // Interaction is refused while the engine is pinned or while the worker's state machine is
      // active.
      return (!Pinned && !((ComponentSlot<Worker>)worker.stateMachine).IsActive());
    }
    public override SceneObject FindSelectableRoot()
    {
      // While replays are enabled, nothing is selectable, whatever the value of Halted.
      if (GameContext.EnableReplays)
      {
        return (null);
      }
      if (!Halted)
      {
        return (base.FindSelectableRoot());
      }
      return (null);
    }
    public override void Add(FrameContext frame)
    {
      base.Add(frame);
      // The label shows only while the engine is not moving, not pinned and has no parent link.
      bool visible = !movement.IsRunning && !Pinned && !((SceneObject)this).HasParentLink;
      MessageLabel label = descriptionLabel;
      if (label != null)
      {
        // Fades start only when the state changes, so a label already in the target state is left
        // alone.
        if (visible && !label.IsNotHidden())
        {
          label.BeginFadeIn();
        }
        if ((!visible) && label.IsShown())
        {
          label.BeginFadeOut();
        }
      }
      Worker worker;
      // A worker parent makes the engine follow the cached "Wagon" track for that worker's
      // animation; any other parent zeroes position and velocity.
      if (ObjectLookup.TryCast<Worker, IMovable>(Parent, out worker))
      {
        Quad<CountdownSnapshot<float, float, float>[], float[], float[], float[]> track;
        // If the cache has no entry, neither branch runs, and position and velocity keep their
        // previous values.
        if (GameContext.GetCurrent().GetScreenManager().GetAnimationCache().TryGetEntry(worker.GetWorkerId(), worker.RenderState.GetAnimationType(), "Wagon", out track))
        {
          // The current frame indexes every array: Second, Third and Fourth give x, y and z, and
          // the z velocity is the negated Third of that frame's snapshot.
          int frameIndex = worker.RenderState.GetFrame();
          ((SceneNode)this).Position2 = new Vector3(track.Second[frameIndex], track.Third[frameIndex], track.Fourth[frameIndex]);
          SetVelocity(new Vector3(0f, 0f, (-track.First[frameIndex].Third)));
          return;
        }
      }
      else
      {
        ((SceneNode)this).Position2 = Vector3.Zero;
        SetVelocity(Vector3.Zero);
      }
    }
  }
  public class LinkedLocomotive : Locomotive
  {
    /// <summary>
    /// Syncs the link flag, reading it through Drag and writing it through ApplyState.
    /// </summary>
    protected Sender LinkState;
    private bool isLinked;
    
    public override void Serialize(ref LqBuffer buffer)
    {
      // LinkState goes first, ahead of the same fields Locomotive pushes.
      buffer.PushAll(LinkState, 
        OwnerSync, 
        SlotSync, 
        QuantitySync, 
        PlacedSync, 
        PositionXMotion, 
        PositionYMotion, 
        VelocityXMotion, 
        VelocityYMotion, 
        StateMotion, updateQueue, 
        xNotifier, 
        yNotifier, 
        zNotifier, 
        worldNotifier, 
        parentNotifier, 
        (Sender)Slots);
    }
    protected bool Drag()
    {
      return (isLinked);
    }
    protected void ApplyState(bool linked)
    {
      LinkState.Remove(this);
      // Pinned is always the inverse of the link, so an unlinked engine also fails
      // CanInteractWith.
      isLinked = linked;
      ((SceneObject)this).Pinned = !linked;
    }
    public override void Initialize()
    {
      base.Initialize();
      LinkState = LqFactory.Create(Priority.High, new ValueFactory<bool>(context => (context as LinkedLocomotive).Drag()), new ItemHandler<bool>((context, value) => (context as LinkedLocomotive).ApplyState(value)));
    }
    public LinkedLocomotive(bool linked, Kind kind) : base(null, kind)
    {
      // The link state is applied during construction, so an unlinked engine starts out pinned.
      ApplyState(linked);
    }
    public override SceneObject FindSelectableRoot()
    {
      // An unlinked engine is never selectable; a linked one still goes through the base's replay
      // and Halted checks.
      if (Drag())
      {
        return (base.FindSelectableRoot());
      }
      return (null);
    }
  }
}
