/*
 * Runs a crafting station that holds a wood block in its left seat and a stone block in its right
 * seat. Each update keeps both blocks glued to the station's transform and velocity. Once both
 * seats are filled, deploying creates a TrackPiece child and puts both blocks to sleep. Animation
 * and a timer progress bar show the crafting state.
 */
using Callbacks;
using Components;
using Contracts;
using Game.Terrain;
using Gameplay;
using Interop2;
using Profiles;
using Statistics;
namespace Wagons2 {
internal class CraftStation:CarriedObject {
public override void Serialize(ref LqBuffer q) {
q.PushAll(PositionXMotion,PositionYMotion,VelocityXMotion,VelocityYMotion,StateMotion,updateQueue,xNotifier,yNotifier,zNotifier,worldNotifier,parentNotifier,(Sender)Slot);
}
public override bool HasCraftTarget() {
return HeldEntity!=null;
}
public MaterialBlock LeftSeat() {
return leftItem;
}
public MaterialBlock RightSeat() {
return rightItem;
}
/// <summary>
/// Local-space seat positions, turned into world positions through TransformMatrix: left at x -0.2,
/// right at x +0.2, both 0.5 along z.
/// </summary>
private Microsoft.Xna.Framework.Vector3 leftOffset=new Microsoft.Xna.Framework.Vector3(-0.2f,0f,0.5f);
private Microsoft.Xna.Framework.Vector3 rightOffset=new Microsoft.Xna.Framework.Vector3(0.2f,0f,0.5f);
private Microsoft.Xna.Framework.Vector3 centerOffset=new Microsoft.Xna.Framework.Vector3(0f,0f,0.5f);
private MaterialBlock leftItem;
private MaterialBlock rightItem;
/// <summary>
/// Only wood with an empty left seat, or stone with an empty right seat, is accepted; any other
/// object or kind gives false.
/// </summary>
public override bool CanCarry(SceneObject q) {
if(q is MaterialBlock) {
MaterialBlock r=q as MaterialBlock;
if(r.GetKind()==MaterialBlock.MaterialKind.Wood&&leftItem==null) {
return true;
}
if(r.GetKind()==MaterialBlock.MaterialKind.Stone&&rightItem==null) {
return true;
}
}
return false;
}
protected override bool IsPrimed() {
return leftItem!=null&&rightItem!=null;
}
/// <summary>
/// Both seats are used here without null checks, so this relies on both being filled, as IsPrimed
/// requires.
/// </summary>
protected override void OnDeploy() {
HeldEntity=new TrackPiece();
HeldEntity.Parent=this;
HeldEntity.Position2=Microsoft.Xna.Framework.Vector3.Zero;
AddChild(HeldEntity);
rightItem.SetAwake(false);
leftItem.SetAwake(false);
}
protected override void OnRelease() {
}
/// <summary>
/// Copying the station's velocity along with the transformed seat position keeps each block moving
/// with the station.
/// </summary>
protected override void HandleInput(UpdateContext q) {
if(leftItem!=null) {
leftItem.Position2=Microsoft.Xna.Framework.Vector3.Transform(leftOffset,TransformMatrix);
leftItem.SetVelocity(Velocity());
}
if(rightItem!=null) {
rightItem.Position2=Microsoft.Xna.Framework.Vector3.Transform(rightOffset,TransformMatrix);
rightItem.SetVelocity(Velocity());
}
if(HeldEntity!=null) {
HeldEntity.SetTransform(centerOffset,Microsoft.Xna.Framework.Vector3.Zero);
}
}
/// <summary>
/// When r is true this is a dry run that only reports fit; when false it claims the block and makes
/// it unselectable. Nothing links once a crafted piece exists.
/// </summary>
public override bool TryLink(SceneObject q,bool r) {
if(HeldEntity!=null) {
return false;
}
if(q is MaterialBlock) {
MaterialBlock s=q as MaterialBlock;
if(s.GetKind()==MaterialBlock.MaterialKind.Stone&&rightItem==null) {
if(!r) {
s.Selectable=false;
rightItem=s;
}
return true;
}
if(s.GetKind()==MaterialBlock.MaterialKind.Wood&&leftItem==null) {
if(!r) {
s.Selectable=false;
leftItem=s;
}
return true;
}
return false;
}
return false;
}
/// <summary>
/// Though it answers a query, this also snaps a fitting block onto its seat position and velocity.
/// </summary>
public override bool CanLinkTo(SceneObject q) {
if(q is MaterialBlock) {
MaterialBlock r=q as MaterialBlock;
if(r.GetKind()==MaterialBlock.MaterialKind.Stone&&rightItem==null) {
r.Position2=Microsoft.Xna.Framework.Vector3.Transform(rightOffset,TransformMatrix);
r.SetVelocity(Velocity());
return true;
}
if(r.GetKind()==MaterialBlock.MaterialKind.Wood&&leftItem==null) {
r.Position2=Microsoft.Xna.Framework.Vector3.Transform(leftOffset,TransformMatrix);
r.SetVelocity(Velocity());
return true;
}
return false;
}
return false;
}
public override void Add(FrameContext q) {
if(leftItem!=null) {
leftItem.RenderState.Play(AnimationData.Type.Idle);
}
if(rightItem!=null) {
rightItem.RenderState.Play(AnimationData.Type.Idle);
}
// While the timer runs before readiness, the one-shot craft animation follows the timer's
// progress; the early return skips the ready branch.
if(!IsReady&&Timer.IsRunning&&HeldEntity!=null) {
HeldEntity.RenderState.SetLooping(false);
HeldEntity.RenderState.Play(AnimationData.Type.Craft);
HeldEntity.RenderState.SyncTo(Timer,false);
return;
}
if(IsReady&&HeldEntity!=null) {
HeldEntity.RenderState.Play(AnimationData.Type.IdleCraft);
HeldEntity.RenderState.SetLooping(true);
}
}
public override void Remove(FrameContext q) {
// Seated blocks are removed along with the station.
base.Remove(q);
if(leftItem!=null) {
leftItem.Remove(q);
}
if(rightItem!=null) {
rightItem.Remove(q);
}
}
public override void Handle(FrameContext q) {
// Draws the timer as a bar filling rightward at the station's position.
q.Input2.Batcher.DrawModel(Timer,Position2,StatusBar.BarStyle.FillRight,255);
}
}
}
