/*
 * Defines a one-shot explosion entity built from a center, a radius and an achievement flag. When
 * Resize runs, it plays a sound and shatters every active worker within the radius that can accept
 * the item. It can unlock an achievement for a local hit. It then spawns a red burst emitter and
 * puts itself to sleep.
 */
namespace Presentation
{
public class BlastMine : Scripting.Context, Layout.IScalable, Scripting.IUpdatable{
	public override void Serialize(ref Callbacks.LqBuffer buffer){
		buffer.PushAll(achievementSignal, centerSignal, radiusSignal, (Profiles.Sender)Slot);
	}
	
	public override void Initialize(){
		base.Initialize();
		centerSignal = Callbacks.LqFactory.Create<Microsoft.Xna.Framework.Vector3>(Callbacks.Priority.Medium, delegate(Scripting.Context entity){
				return (entity as BlastMine).center;
			}, delegate(Scripting.Context entity, Microsoft.Xna.Framework.Vector3 value){
				(entity as BlastMine).center = value;
			});
		radiusSignal = Callbacks.LqFactory.Create<float>(Callbacks.Priority.Medium, delegate(Scripting.Context entity){
				return (entity as BlastMine).radius;
			}, delegate(Scripting.Context entity, float value){
				(entity as BlastMine).radius = value;
			});
		achievementSignal = Callbacks.LqFactory.Create<bool>(Callbacks.Priority.Medium, delegate(Scripting.Context entity){
				return (entity as BlastMine).grantsAchievement;
			}, delegate(Scripting.Context entity, bool value){
				(entity as BlastMine).grantsAchievement = value;
			});
	}
	
	public BlastMine(Microsoft.Xna.Framework.Vector3 center,float radius,bool grantsAchievement) : base(Scripting.Switch.On){
		this.center=center;
		this.radius=radius;
		this.grantsAchievement=grantsAchievement;
	}
	
	public int Scale(){ return 0; }
	
	public void Resize(Statistics.UpdateContext context){
		Protocols.GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_pufferfish_exploding",center,context.Input.GetSelectionInfo(center),null);
		// The query box is 2·radius on each side around the center's X/Y, so it bounds the circle;
		// radius 5 gives a 10×10 box. The exact test is done in the callback on squared 3D
		// distance.
		App.Contracts.AreaQuery area=new App.Contracts.AreaQuery(new Microsoft.Xna.Framework.Vector2(center.X,center.Y),2*radius,2*radius);
		float radiusSquared=radius*radius;
		this.Query(delegate(Layout.IEntity entity){
			Microsoft.Xna.Framework.Vector3 entityPosition=entity.WorldPosition;
			float distanceSquared=(entityPosition-center).LengthSquared();
			// An entity is hit only if it is a Worker that is active, strictly inside the radius,
			// and CanAcceptItem returns true.
			if(entity is Gameplay.Worker && (entity as Scripting.Context).IsActive && distanceSquared<radiusSquared && ((Components.SceneObject)(entity as Gameplay.Worker)).CanAcceptItem(context.Input)){
				AddChild(new Effects.ModelExplosion((entity as Gameplay.Worker).RenderState.GetMesh(),entityPosition,entity.Velocity(),entity.Position(),Profiles.ParticleEmitter.EmitterPreset.Default));
				// The unlock is requested only on a non-remote instance, once for each worker hit.
				if(grantsAchievement && !IsRemote()){
					Protocols.GameContext.GetCurrent().GetSaveManager().UnlockAchievement(GameEngine.AchievementID._13_00_BLAST_FISHING);
				}
			}
			return true;
		},ref area);
		Contracts.ParticleEmitter emitter=new Contracts.ParticleEmitter(null,0.2f);
		// This clamp changes the stored center, not only the emitter position.
		if(center.Z<0.01f){ center.Z=0.01f; }
		// A radius of 2.5 or less picks the small burst; the pufferfish's radius of 5 picks the
		// full one.
		emitter.SetMode(radius<=2.5f ? Contracts.ParticleEmitter.EmitterMode.SmallRedBurst : Contracts.ParticleEmitter.EmitterMode.RedBurst);
		emitter.Position = center;
		emitter.Restart();
		AddChild(new Screens.Emitter(emitter,true));
		SetAwake(false);
	}
	private Microsoft.Xna.Framework.Vector3 center;
	
	private float radius;
	
	private bool grantsAchievement;
	
	private Profiles.Sender centerSignal;
	
	private Profiles.Sender radiusSignal;
	
	private Profiles.Sender achievementSignal;
}
}
