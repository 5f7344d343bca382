/*
 * Models a descending balloon that carries a load and drops it onto an affected parent. The flavor
 * sets how many track pieces it carries and how far the balloon sits above them. Apply lowers the
 * altitude on each update and performs the drop. Remove draws the stack at the current altitude.
 * Flavor and altitude are exposed to the buffer through two senders that Initialize builds.
 */
namespace Game.Terrain
{
public class Balloon : Components.SceneObject, Layout.IMovement, Scripting.IUpdatable{
	private const float AltitudeRate = -1f;

	public override void Serialize(ref Callbacks.LqBuffer buffer){
		buffer.PushAll(flavorSignal, UpdateSignal, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Profiles.Sender)Slot);
	}
	private Microsoft.Xna.Framework.Vector3 balloonOffset;
	
	protected Profiles.Sender UpdateSignal;
	
	private Contracts.ModelAsset trackModel;
	
	private Contracts.ModelAsset balloonModel;
	
	private Profiles.Sender flavorSignal;
	
	public Scripting.Layer Layer(){ return Scripting.Layer.Front; }
	
	/// <summary>
	/// Any flavor not listed, including the default value, gets one track piece and the short
	/// offset. Options 1 to 3 use the long offset with 3, 4 or 5 pieces. trackCount sets both the
	/// number of pieces drawn in Remove and the number dropped in Apply.
	/// </summary>
	public void SetState(Support.Flavor v){ flavor = v;
		switch(v){
			default:
				trackCount = 1;
				balloonOffset = SmallOffset;
				break;
			case Support.Flavor.Option1:
				balloonOffset = LargeOffset;
				trackCount = 3;
				break;
			case Support.Flavor.Option2:
				balloonOffset = LargeOffset;
				trackCount = 4;
				break;
			case Support.Flavor.Option3:
				balloonOffset = LargeOffset;
				trackCount = 5;
				break;
		}
	}
	private Support.Flavor flavor;
	public Support.Flavor GetState(){ return flavor; }
	
	public override void Initialize(){
		base.Initialize();
		UpdateSignal = Statistics.NetSerializers.CreateSender(Callbacks.Priority.High, delegate(Scripting.Context entity){
				return (entity as Balloon).altitude;
			}, delegate(Scripting.Context entity, float value){
				(entity as Balloon).altitude = value;
			}, delegate(){
				return false;
			});
		// Flavor is carried as a byte, and the setter goes through SetState so that trackCount and
		// balloonOffset are rebuilt to match.
		flavorSignal = Callbacks.LqFactory.Create<byte>(Callbacks.Priority.High, delegate(Scripting.Context entity){
				return (byte)(entity as Balloon).flavor;
			}, delegate(Scripting.Context entity, byte value){
				(entity as Balloon).SetState((Support.Flavor)value);
			});
	}
	
	public override void Destroy(){
		base.Destroy();
	}
	/// <summary>
	/// Starts at 20 and falls by one unit per second of game time in Apply, so the drop condition
	/// is first met after about 19.75 seconds.
	/// </summary>
	private float altitude = 20f;
	
	private int trackCount = 3;
	
	public Balloon() : base(true, Callbacks.Priority.High, Scripting.Switch.On){
		LoadModels();
	}
	
	private void LoadModels(){
		trackModel = GetPrimaryService().LoadModel("Track_1_straight" + Contracts.BiomeExtensions.GetSuffix(GetLayer()));
		balloonModel = GetPrimaryService().LoadModel("Balloon_1");
		balloonModel.Play(Contracts.AnimationData.Type.Respawn);
		renderState = GetPrimaryService().LoadModel("Target_1");
	}
	
	public void Apply(Statistics.UpdateContext context){
		altitude += -1f * (float)context.Time.ElapsedGameTime.TotalSeconds;
		UpdateSignal.Remove(this);
		// The drop needs a parent that implements IAffected. The carrier is captured before this
		// node's parent is cleared, because the new objects are re-parented onto it.
		if(altitude <= 0.25f && Parent is Statistics.IAffected){
			Scripting.IMovable carrier = Parent;
			((Presentation.SceneNode)this).Parent = null;
			if(carrier != null){
				switch(flavor){
					// The default flavor drops a single wagon entity, and options 1 to 3 drop
					// trackCount track pieces. Each new object is added as a child here and is
					// then given the carrier as its scene parent.
					case default(Support.Flavor):
						Components.SceneObject wagon = new Wagons.WorldEntity();
						AddChild(wagon);
						((Presentation.SceneNode)wagon).Parent = carrier;
						break;
					case Support.Flavor.Option1:
					case Support.Flavor.Option2:
					case Support.Flavor.Option3:
						for(int i=0;i<trackCount;i++){
							TrackPiece track=new TrackPiece();
							AddChild(track);
							((Presentation.SceneNode)track).Parent = carrier;
						}
						break;
				}
			}
			SetAwake(false);
		}
	}
	
	private static Microsoft.Xna.Framework.Vector3 LargeOffset = new Microsoft.Xna.Framework.Vector3(-0.1f,-0.1f,-1.0f);
	
	public override void Add(Interop2.FrameContext frame){
		base.Add(frame);
	}
	
	private static Microsoft.Xna.Framework.Vector3 SmallOffset = new Microsoft.Xna.Framework.Vector3(-0.1f,-0.1f,-0.5f);
	
	public override void Remove(Interop2.FrameContext frame){
		base.Remove(frame);
		Microsoft.Xna.Framework.Matrix world=TransformMatrix;
		// Z is replaced by altitude. X gets a sideways sway of amplitude 0.02; sin(t·π) repeats
		// every 2 seconds.
		world.Translation = new Microsoft.Xna.Framework.Vector3(world.Translation.X,world.Translation.Y,altitude)+new Microsoft.Xna.Framework.Vector3(0.02f*(float)System.Math.Sin(1.0*frame.Time.TotalGameTime.TotalSeconds*System.Math.PI),0,0);
		Contracts.Permissions flags=Contracts.Permissions.None;
		if(this.IsSolid){flags |= Contracts.Permissions.Option8;}
		if(this.IsMovable){flags |= Contracts.Permissions.Option4;}
		if(this.Pinned){flags |= Contracts.Permissions.Option2;}
		if(this.HasPendingOverride){flags |= Contracts.Permissions.Option1;}
		// Each piece is drawn and the position is then raised by the model height. With 3 pieces
		// of height h, the balloon base ends 3h above altitude.
		for(int i=0;i<trackCount;i++){
			this.trackModel.Draw(world, frame.Input2, flags);
			world.Translation+=new Microsoft.Xna.Framework.Vector3(0,0,trackModel.GetHeight());
		}
		// The flavor offset is added last, moving the balloon 0.5 or 1.0 down on Z and 0.1 on X
		// and Y.
		world.Translation += balloonOffset;
		balloonModel.Draw(world, frame.Input2,flags);
	}
}
}
