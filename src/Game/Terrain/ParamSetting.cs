/*
 * Hidden ground tile that chooses its grass model, and for several layers a random Z rotation,
 * from its terrain layer in ApplyTerrain. For layers Option3 and Option5 it may also create a
 * GrassTile2 of the same layer as a child, and it calls SetAwake. The parameterless constructor
 * uses Option1.
 */
using App.Contracts;
using Support;
using GameEngine;
using Protocols;
using Callbacks;
using Statistics;
using Rendering;
using Scripting;
using Interop2;
using Layout;
using Effects;
using Microsoft.Xna.Framework;
using Components;
using Screens;
using Gameplay;
using Contracts;
using System.Runtime.CompilerServices;

namespace Game.Terrain
{
	public class ParamSetting : SceneObject, IAffected
	{
		public override void Serialize(ref LqBuffer q) {
			q.PushAll(this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, Slot);
		}

		public ParamSetting()
			: this(Kind.Option1) {
		}

		public ParamSetting(Kind q)
			: base(false, Priority.High, Scripting.Switch.On) {
			this.SetLayer(q);
			this.Hidden = true;
		}

		protected override void ApplyTerrain() {
			base.ApplyTerrain();
			string text = string.Empty;
			switch (this.GetLayer()) {
				// Option1 and Option0 share the plain model and keep their rotation.
				case Kind.Option1:
				case Kind.Option0: {
					text = "Grass_1";
					break;
				}
				case Kind.Option3: {
					text = "Grass_1";
					if (this.IsLocalAuthority) {
						// The extra tile is created only on the local authority, and it gets this
						// tile's Parent before being added as a child.
						GrassTile2 snowGrass = new GrassTile2(Kind.Option3);
						snowGrass.Parent = this.Parent;
						base.AddChild(snowGrass);
						this.SetAwake(true);
					}
					break;
				}
				case Kind.Option2: {
					text = "Grass_desert_1";
					this.rotation.Z = this.GetPrimaryService().NextAngle();
					break;
				}
				case Kind.Option4: {
					text = (string)this.GetPrimaryService().PickRandom(new string[] {
						"Grass_lava_1",
						"Grass_lava_2"
					});
					this.rotation.Z = this.GetPrimaryService().NextAngle();
					break;
				}
				case Kind.Option6: {
					text = "Grass_underwater";
					this.rotation.Z = this.GetPrimaryService().NextAngle();
					break;
				}
				case Kind.Option5: {
					text = "Grass_1";
					// Here the child is added before its Parent is set, and SetAwake below runs
					// even without local authority.
					if (this.IsLocalAuthority) {
						GrassTile2 spaceGrass = new GrassTile2(Kind.Option5);
						base.AddChild(spaceGrass);
						spaceGrass.Parent = this.Parent;
					}
					this.SetAwake(true);
					break;
				}
				case Kind.Option7:
				case Kind.Option8: {
					text = "Grass_mars";
					this.rotation.Z = this.GetPrimaryService().NextAngle();
					break;
				}
				// Any other layer gets the same random pair of models and random rotation as
				// Option4.
				default: {
					text = (string)this.GetPrimaryService().PickRandom(new string[] {
						"Grass_lava_1",
						"Grass_lava_2"
					});
					this.rotation.Z = this.GetPrimaryService().NextAngle();
					break;
				}
			}
			// The model is loaded once, after the switch has chosen its name.
			this.renderState = this.GetPrimaryService().LoadModel(text);
		}
	}
}
