/*
 * Implements a pufferfish that alternates between idle and hunting. On each update, Attach
 * advances a countdown and, when the fish is not led, picks the nearest valid worker within 3
 * units. While hunting it swims toward that worker and inflates, and it explodes when inflation
 * reaches 1. While idle it steers with flocking forces and deflates. Prepare turns inflation into
 * a 1-to-2 vector. Inflation and the flock targets are exposed through senders that Initialize
 * builds.
 */
namespace Wagons2
{
public class Pufferfish : Gameplay.Creature, Game.Terrain.IShopReceiver, Entities.IEntityMover, Layout.IAnimatable, Scripting.IUpdatable, Rendering.IRenderVisitor, Statistics.IDrawable, Protocols.IInteractive{
	private const float DetectionRange = 3f;

	private const float DetectionRangeSquared = 9f;

	public override void Serialize(ref Callbacks.LqBuffer buffer){
		buffer.PushAll(stateSignal, targetsSignal, healthChannel, stateChannel, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Profiles.Sender)Slot);
	}
	
	public override Microsoft.Xna.Framework.Vector3 GetLookOffset(){
		return new Microsoft.Xna.Framework.Vector3(0,0,0.7f);
	}
	
	/// <summary>
	/// Runs from the constructor. Idle is queued as the pending state, so the first free Attach
	/// enters it and rolls its real duration.
	/// </summary>
	private void Setup(){
		renderState=GetPrimaryService().LoadModel("Fish_2");
		soundName=null;
		turnRate=0.03f;
		speed=0.2f;
		pendingState=PufferfishState.Idle;
		rotation.Z=GetPrimaryService().NextAngle();
		InvalidateMatrix();
		this.flockTargets=new System.Collections.Generic.List<Game.Terrain.PhysicsBody>();
		stateTimer=new Protocols.Countdown(5f,Callbacks.Priority.Low,null,false);
		Selectable=true;
	}
	
	public override void Initialize(){
		base.Initialize();
		targetsSignal = Statistics.NetSerializers.CreateSender<Game.Terrain.PhysicsBody>(Callbacks.Priority.High, delegate(Scripting.Context entity){
				return (entity as Pufferfish).flockTargets;
			}, delegate(Scripting.Context entity, System.Collections.Generic.List<Game.Terrain.PhysicsBody> targets){
				(entity as Pufferfish).flockTargets = targets;
			}, FindById);
		stateSignal = Callbacks.LqFactory.Create<float>(Callbacks.Priority.High, delegate(Scripting.Context entity){
				return (entity as Pufferfish).inflation;
			}, delegate(Scripting.Context entity, float value){
				(entity as Pufferfish).inflation = value;
			});
	}
	private float huntDuration = 1.5f;
	
	public Pufferfish() : base(1.5f,1f,0.95f,new Profiles.Shape(0.5f)){
		Setup();
	}

	/// <summary>
	/// Idle lasts 12 to 32 seconds when led and 5 to 22 seconds otherwise. Hunting lasts 1.5
	/// seconds. The timer restarts before the new state is recorded.
	/// </summary>
	private void EnterState(Statistics.UpdateContext context, PufferfishState newState){ pendingState=null;
		switch(newState){
			case(PufferfishState.Idle):
				if(hasLeader){
					stateTimer.Duration = CalmMinTime+CalmRandomTime*(float)seededRandom.NextDouble();
				}else{
					stateTimer.Duration = 5f+IdleRandomTime*(float)seededRandom.NextDouble();
				}
				break;
			
			case(PufferfishState.Hunting):
				stateTimer.Duration = huntDuration;
				break;
		}
		stateTimer.Start();
		state=newState;
	}
	
	/// <summary>
	/// Every state returns to Idle, so a hunt ends when its timer expires.
	/// </summary>
	private PufferfishState NextState(){ switch(state){
			default:
				return PufferfishState.Idle;
		}
	}
	
	/// <summary>
	/// Copies the targets into the existing list instead of keeping the caller's list. Any non-null
	/// leader stops target seeking and makes the fish deflate only.
	/// </summary>
	public void SetTargets(System.Collections.Generic.List<Game.Terrain.PhysicsBody> targets,Game.Terrain.PhysicsBody leader){
		flockTargets.Clear();
		flockTargets.AddRange(targets);
		hasLeader=leader!=null;
		targetsSignal.Remove(this);
	}
	private float inflation;
	
	private System.Collections.Generic.List<Game.Terrain.PhysicsBody> flockTargets;
	
	private bool hasLeader;
	private const float InitialTimer = 5f;
	
	private const float IdleRandomTime = 17f;
	
	private const float IdleMinTime = 5f;
	
	private const float CalmMinTime = 12f;
	
	private const float CalmRandomTime = 20f;
	protected Profiles.Sender targetsSignal;

	public override void Attach(Statistics.UpdateContext context){
		PufferfishState previousState=state;
		// A fish held by an enabled worker inflates on every update, even though the early return
		// below skips the rest of the logic while it has a parent.
		if(Parent is Gameplay.Worker && !(Parent as Gameplay.Worker).isDisabled){
			UpdateInflation(context,true);
		}
		if(IsInZoomArea || Parent!=null){
			return;
		}
		if(pendingState.HasValue){
			EnterState(context,pendingState.Value);
		}
		stateTimer.Update(context.Time);
		if(stateTimer.IsExpired){
			EnterState(context,NextState());
		}
		// Only a fish that is not hunting and has no leader looks for a target. The search uses
		// IsValidTarget within 3 units and also rejects disabled workers.
		if(state!=PufferfishState.Hunting && !hasLeader){
			Components.SceneObject found=context.Input.FindNearestNode(Position2,IsValidTarget,3f);
			if(found!=null && !(found as Gameplay.Worker).isDisabled){
				target=found;
				EnterState(context,PufferfishState.Hunting);
			}
		}
		switch(state){
			case PufferfishState.Hunting:
				// Chases the target chosen when the hunt began. A new inflate sound starts only
				// when none exists or the last one has stopped. It gets a random id so that its
				// handle can be fetched back.
				base.TryApproach(target.Position2,3f);
				UpdateInflation(context,true);
				if(inflateSound==null || inflateSound.IsStopped()){
					string soundId="BlowFish"+seededRandom.NextNonNegativeInt().ToString();
					GetTertiaryService().PlaySoundByName("sfx_pufferfish_loading_short",WorldPosition,((Components.SceneObject)this).GetLayer(),soundId);
					inflateSound=GetTertiaryService().GetSoundHandle(soundId);
					inflateSound?.SetScaledVolume(inflation);
				}
				break;
			case PufferfishState.Idle:
				// Comparing against the state saved at the top stops the sound only on the first
				// idle update after a hunt.
				if(previousState==PufferfishState.Hunting && inflateSound!=null){
					inflateSound.voice.Value.Stop(App.NativeLayouts.VolumeLevel.Immediate);
					inflateSound.voice.Value.Release();
				}
				if(flockTargets.Count>0){
					// Cohesion is 0.1, alignment is 0.125 and the radius is 4.
					Microsoft.Xna.Framework.Vector3 force=ComputeFlockForce(flockTargets,FlockCohesion,FlockAlignment,4f);
					Thrust(force);
				}
				UpdateInflation(context,false);
				break;
		}
		// Speed is capped at 0.2 before the base update runs.
		ClampVelocity(speed);
		base.Attach(context);
	}

	/// <summary>
	/// Inflation changes by 0.2 per second. Starting from 0, a 1.5-second hunt reaches only 0.3, so
	/// an explosion needs a fish held for a longer time or several hunts close together. A led fish
	/// only deflates, down to 0, whatever the value of inflating.
	/// </summary>
	private void UpdateInflation(Statistics.UpdateContext context, bool inflating){
		if(hasLeader){
			if(inflation>0f){
				inflation-=0.2f*(float)context.Time.ElapsedGameTime.TotalSeconds;
				if(inflation<0f){
					inflation=0f;
				}
				stateSignal.Remove(this);
				return;
			}
			inflation=0f;
			return;
		}
		if(inflating){
			inflation+=0.2f*(float)context.Time.ElapsedGameTime.TotalSeconds;
			if(inflation>=1f){
				Explode(context);
			}
		}else{
			inflation-=0.2f*(float)context.Time.ElapsedGameTime.TotalSeconds;
			if(inflation<=0f){
				inflation=0f;
			}
		}
		stateSignal.Remove(this);
	}
	private const float FlockCohesion = 0.1f;
	
	private const float FlockAlignment = 0.125f;
	
	private const float FlockRadius = 4f;
	
	private const float BlastRadius = 5f;
	
	private void Explode(Statistics.UpdateContext context){
		// Radius 5 gives an inner bound of 4.2 (squared 17.64). Trees and rocks at or beyond it
		// are chopped or mined twice and then skipped.
		int blastRadius=5;
		System.Collections.Generic.List<Components.SceneObject> nearby=((Components.SceneObject)this).FindNearby(WorldPosition,blastRadius);
		float innerRadiusSquared=blastRadius-0.8f;
		innerRadiusSquared*=innerRadiusSquared;
		System.Collections.Generic.List<Effects.Pair<Components.SceneObject,Microsoft.Xna.Framework.Vector3>> hits=new System.Collections.Generic.List<Effects.Pair<Components.SceneObject,Microsoft.Xna.Framework.Vector3>>();
		foreach(var item in nearby){
			var itemPosition=item.WorldPosition;
			if((itemPosition-WorldPosition).LengthSquared()>=innerRadiusSquared){
				Gameplay.PropertyState tree;
				if(Support.ObjectLookup.TryCast<Gameplay.PropertyState,Components.SceneObject>(item,out tree)){
					tree.ChopOnce();
					tree.ChopOnce();
					continue;
				}
				Gameplay.ObjectProperty rock;
				if(Support.ObjectLookup.TryCast<Gameplay.ObjectProperty,Components.SceneObject>(item,out rock)){
					rock.Mine();
					rock.Mine();
					continue;
				}
			}
			// Workers are left out of the hit list because the BlastMine below shatters workers
			// inside its radius.
			if(item is Gameplay.Worker){
				continue;
			}
			if(item.CanAcceptItem(context.Input)){
				hits.Add(new Effects.Pair<Components.SceneObject,Microsoft.Xna.Framework.Vector3>(item,itemPosition));
			}
		}
		// The mine grants the achievement only when this fish is held by a worker.
		AddChild(new Presentation.BlastMine(WorldPosition,blastRadius,Parent is Gameplay.Worker));
		TryInteract(context.Input);
	}
	
	public override void Destroy(){
		base.Destroy();
	}
	
	public override void Remove(Interop2.FrameContext frame){
		base.Remove(frame);
	}
	
	public override void Add(Interop2.FrameContext frame){
		base.Add(frame);
		if(Parent is Gameplay.Worker){
			// While held by a worker, the local position comes from the mesh's base translation
			// and the animation is not updated.
			var offset=renderState.GetMesh().BaseTransform.Translation;
			position=offset-offset*Position();
			InvalidateMatrix();
			return;
		}
		UpdateAnimation(frame);
	}
	
	public override void Prepare(Statistics.UpdateContext context){
		base.Prepare(context);
		// Inflation is capped at 1, so the vector ranges from (1,1,1) to (2,2,2).
		float amount=System.Math.Min(1f,inflation);
		SetPosition(new Microsoft.Xna.Framework.Vector3(1+amount,1+amount,1+amount));
	}
	
	protected virtual void UpdateAnimation(Interop2.FrameContext frame){
		// Playback speed is 0.12 divided by planar speed. The swim clip plays above 0.002 and the
		// idle clip plays otherwise.
		float velocity=Velocity2().Length();
		renderState.SetSpeed(0.12f/velocity);
		if(velocity>0.002f){
			RenderState.Play(Contracts.AnimationData.Type.Swim);
		}else{
			RenderState.Play(Contracts.AnimationData.Type.Idle);
		}
	}
	
	protected override void OnSpawn(){
		GetTertiaryService().PlaySoundByName("sfx_pufferfish_pickup",WorldPosition,CurrentTile,null);
	}
	
	public int GetRenderLayer(){
		return 10;
	}
	
	public void PlayOpenAnimation(Interop2.FrameContext frame){
		renderState.Draw(TransformMatrix,frame.Input2,Contracts.Permissions.Combo139);
	}
	
	public void PlayCloseAnimation(Interop2.FrameContext frame){
		renderState.Draw(TransformMatrix,frame.Input2,Contracts.Permissions.Combo72);
	}
	private Protocols.Countdown stateTimer;
	
	private Statistics.SoundHandle inflateSound;
	
	private const float MaxInflation = 1f;
	
	private PufferfishState state;
	
	private PufferfishState? pendingState;
	
	private Components.SceneObject target;
	
	protected override void OnParentChanged(Scripting.IMovable parent){
		base.OnParentChanged(parent);
		// The Z offset is 0 while the fish is held by a worker and 0.475 otherwise.
		if(parent is Gameplay.Worker){
			position.Z=0;
			return;
		}
		position.Z=0.475f;
	}
	protected Profiles.Sender stateSignal;

	private static bool IsValidTarget(Components.SceneObject candidate){
		// A worker qualifies only when its state machine slot is inactive and the worker is not
		// dead.
		return candidate is Gameplay.Worker && !((Scripting.ComponentSlot<Gameplay.Worker>)(candidate as Gameplay.Worker).stateMachine).IsActive() && !(candidate as Gameplay.Worker).IsDead();
	}

	private enum PufferfishState{
		Idle = 0,
		Hunting = 1,
	}
}
}
