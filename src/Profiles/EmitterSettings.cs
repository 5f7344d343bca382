/*
 * Holds the tunable values for one particle emitter and fills them from keyed configuration
 * through SetValue overloads, one for each value type. Each overload returns true when it
 * recognises the key and false otherwise. A "preset" key copies the fields of another settings
 * object over this one, so keys that come after it override the preset and keys that come before
 * it are lost. A "next" key names the settings for a follow-up emitter, and CreateEmitter builds a
 * ParticleEmitter bound to an owner object.
 */
using System.Collections.Generic;
using Components;
using Contracts;
using Microsoft.Xna.Framework;
using Protocols;
using Screens;
using Support;


namespace Profiles;

public class EmitterSettings : Resolved
{
	/// <summary>
	/// Null means particles have no model and are drawn as sprites.
	/// </summary>
	public List<ModelAsset> Models;

	public float Radius;

	/// <summary>
	/// Each particle's lifetime is drawn uniformly between MinLifeTime and MaxLifeTime.
	/// </summary>
	public float MinLifeTime;

	public float MaxLifeTime;

	public Vector3 Direction;

	/// <summary>
	/// Added to each particle's velocity for every second of its life.
	/// </summary>
	public Vector3 Acceleration;

	public float SpawnInterval;

	public float Scale;

	public bool AddParentDirection;

	/// <summary>
	/// Each axis adds a random share of its component, from zero up to the whole, to the spawn
	/// velocity.
	/// </summary>
	public Vector3 RandomDirectionScale;

	public bool RandomModelSelection;

	public bool EnableGravity;

	/// <summary>
	/// Fixes the size of the emitter's particle array when the emitter is constructed.
	/// </summary>
	public int MaxParticles;

	public int MaxParticlesPerSpawn;

	public Microsoft.Xna.Framework.Color Color1;

	public bool UseModelColor;

	/// <summary>
	/// A non-zero colour makes particles blend from Color1 at birth to Color2 at death, unless
	/// UseModelColor is set.
	/// </summary>
	public Microsoft.Xna.Framework.Color Color2;

	/// <summary>
	/// Adds a random XY offset, up to half of Radius each way, to each spawn position.
	/// </summary>
	public bool RandomPosition;

	/// <summary>
	/// Spawns particles at sampled mesh points and draws them as sprites.
	/// </summary>
	public bool ModelEmitter;

	public bool EnableAmbient;

	/// <summary>
	/// Bursts repeat while the burst count is below this value; 0 or 1 gives a single burst.
	/// </summary>
	public int NumberOfSpawns;

	public bool TakeParentTransformation;

	public Vector3 RotationSpeed;

	/// <summary>
	/// Settings for the emitter that starts when this one runs out of particles.
	/// </summary>
	public EmitterSettings NextPreset;

	public bool NextCopyLastPosition;

	/// <summary>
	/// Adds this, multiplied by the unit direction of the spawn position, to the velocity, which
	/// pushes particles outward.
	/// </summary>
	public Vector3 PositionDirectionScale;

	/// <summary>
	/// Seconds the last particle stays drawn after all the others have died; 0 ends the emitter at
	/// once.
	/// </summary>
	public float OverTime;

	public Vector3 ModelRotation;

	public bool FadeAlpha;

	/// <summary>
	/// Positive infinity in Direction.X is the marker checked here.
	/// </summary>
	public bool IsUnbounded()
	{
		return Direction.X == float.PositiveInfinity;
	}

	/// <summary>
	/// Color2 and ModelRotation keep their zero defaults, so no colour blend or extra rotation
	/// applies unless they are set.
	/// </summary>
	public EmitterSettings()
	{
		Models = null;
		Radius = 0.5f;
		MinLifeTime = 0.5f;
		MaxLifeTime = 0.6f;
		Direction = new Vector3(0f, 0f, 0.4f);
		Acceleration = new Vector3(0f, 0f, -0.4f);
		SpawnInterval = 0.1f;
		Scale = 1f;
		AddParentDirection = false;
		RandomDirectionScale = Vector3.Zero;
		RandomModelSelection = false;
		EnableGravity = false;
		MaxParticles = 5;
		MaxParticlesPerSpawn = 5;
		Color1 = new Microsoft.Xna.Framework.Color(byte.MaxValue, (byte)0, (byte)0, byte.MaxValue);
		RandomPosition = false;
		ModelEmitter = false;
		EnableAmbient = false;
		NumberOfSpawns = 0;
		TakeParentTransformation = false;
		RotationSpeed = Vector3.Zero;
		NextPreset = null;
		UseModelColor = false;
		NextCopyLastPosition = false;
		PositionDirectionScale = Vector3.Zero;
		OverTime = 0f;
		FadeAlpha = true;
	}

	public override bool SetValue(string key, string value)
	{
        switch (key)
		{
        case "model":
            // A single name replaces any existing list; null clears it.
            if (value == null)
			{
				Models = null;
			}
			else
			{
				Models = new List<ModelAsset>
				{
					GameContext.GetCurrent().GetScreenManager().FindAsset(value)
				};
			}
			return true;
        case "preset":
            {
				// A name that does not resolve to EmitterSettings leaves this object unchanged,
				// but the key still counts as handled.
				EmitterSettings preset = GameContext.GetCurrent().GetScreenManager().LoadOrDefault(value, (string)null) as EmitterSettings;
				if (preset != null)
				{
					preset.CopyTo(this);
				}
				return true;
			}
        case "next":
            // Null when the name does not resolve to EmitterSettings, which disables the follow-up
            // emitter.
            NextPreset = GameContext.GetCurrent().GetScreenManager().LoadOrDefault(value, (string)null) as EmitterSettings;
            return true;
        default: return false;
		}
	}

	/// <summary>
	/// Model names are appended, so a list given after a preset extends a copy of that preset's list.
	/// </summary>
	public override bool SetValue(string key, List<string> value)
	{
		if (key == "models")
		{
			if (value == null)
			{
				Models = null;
				return true;
			}
			if (this.Models == null)
			{
				this.Models = new List<ModelAsset>();
			}
			else
			{
				// CopyTo shares the list reference, so appending in place would also change the
				// preset's list.
				this.Models = new List<ModelAsset>(this.Models);
			}
			foreach (string name in value)
			{
				this.Models.Add(GameContext.GetCurrent().GetScreenManager().FindAsset(name));
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Handles preset and next like the string overload, but with an object that is already
	/// resolved.
	/// </summary>
	public override bool SetValue(string key, Resolved value)
	{
        switch (key)
		{
        case "preset":
            {
				EmitterSettings preset = value as EmitterSettings;
				if (preset != null)
				{
					preset.CopyTo(this);
				}
				return true;
			}
        case "next":
            NextPreset = value as EmitterSettings;
            return true;
        default: return false;
		}
	}

	/// <summary>
	/// Copies values and references alike, so Models and NextPreset end up shared; FadeAlpha is not
	/// among the copied fields and keeps the target's value.
	/// </summary>
	private void CopyTo(EmitterSettings target)
	{
		target.Models = this.Models;
		target.Radius = this.Radius;
		target.MinLifeTime = this.MinLifeTime;
		target.MaxLifeTime = this.MaxLifeTime;
		target.Direction = this.Direction;
		target.Acceleration = this.Acceleration;
		target.SpawnInterval = this.SpawnInterval;
		target.Scale = this.Scale;
		target.AddParentDirection = this.AddParentDirection;
		target.RandomDirectionScale = this.RandomDirectionScale;
		target.RandomModelSelection = this.RandomModelSelection;
		target.EnableGravity = this.EnableGravity;
		target.MaxParticles = this.MaxParticles;
		target.MaxParticlesPerSpawn = this.MaxParticlesPerSpawn;
		target.Color1 = this.Color1;
		target.Color2 = this.Color2;
		target.RandomPosition = this.RandomPosition;
		target.ModelEmitter = this.ModelEmitter;
		target.EnableAmbient = this.EnableAmbient;
		target.NumberOfSpawns = this.NumberOfSpawns;
		target.TakeParentTransformation = this.TakeParentTransformation;
		target.RotationSpeed = this.RotationSpeed;
		target.NextPreset = this.NextPreset;
		target.UseModelColor = this.UseModelColor;
		target.NextCopyLastPosition = this.NextCopyLastPosition;
		target.PositionDirectionScale = this.PositionDirectionScale;
		target.OverTime = this.OverTime;
		target.ModelRotation = this.ModelRotation;
	}

	public override bool SetValue(string key, int value)
	{
		switch (key)
		{
        case "maxParticles":
            this.MaxParticles = value;
            return true;
        case "numberOfSpawns":
            this.NumberOfSpawns = value;
            return true;
        case "maxParticlesPerSpawn":
            this.MaxParticlesPerSpawn = value;
            return true;
        default: return false;
		}
	}

	public override bool SetValue(string key, bool value)
	{
		switch (key)
		{
        case "addParentDirection":
            this.AddParentDirection = value;
            return true;
        case "randomModelSelection":
            this.RandomModelSelection = value;
            return true;
        case "takeParentTransformation":
            this.TakeParentTransformation = value;
            return true;
        case "enableAmbient":
            this.EnableAmbient = value;
            return true;
        case "useModelColor":
            this.UseModelColor = value;
            return true;
        case "nextCopyLastPosition":
            this.NextCopyLastPosition = value;
            return true;
        case "modelEmitter":
            this.ModelEmitter = value;
            return true;
        case "enableGravity":
            this.EnableGravity = value;
            return true;
        case "randomPosition":
            this.RandomPosition = value;
            return true;
        default: return false;
		}
	}

	public override bool SetValue(string key, float value)
	{
		switch (key)
		{
        case "radius":
            this.Radius = value;
            return true;
        case "maxLifeTime":
            this.MaxLifeTime = value;
            return true;
        case "minLifeTime":
            this.MinLifeTime = value;
            return true;
        case "spawnInterval":
            this.SpawnInterval = value;
            return true;
        case "scale":
            this.Scale = value;
            return true;
        case "overTime":
            this.OverTime = value;
            return true;
        default: return false;
		}
	}

	public override bool SetValue(string key, Vector3 value)
	{
		switch (key)
		{
        case "direction":
            this.Direction = value;
            return true;
        case "randomDirectionScale":
            this.RandomDirectionScale = value;
            return true;
        case "acceleration":
            this.Acceleration = value;
            return true;
        case "rotationSpeed":
            this.RotationSpeed = value;
            return true;
        case "positionDirectionScale":
            this.PositionDirectionScale = value;
            return true;
        case "modelRotation":
            this.ModelRotation = value;
            return true;
        default: return false;
		}
	}

	public override bool SetValue(string key, Microsoft.Xna.Framework.Color value)
	{
		switch (key)
		{
        case "color1":
            this.Color1 = value;
            return true;
        case "color2":
            this.Color2 = value;
            return true;
        default: return false;
		}
	}

	/// <summary>
	/// The particle array is sized from MaxParticles at this point, so later changes to
	/// MaxParticles do not affect this emitter.
	/// </summary>
	public Screens.ParticleEmitter CreateEmitter(SceneObject owner)
    {
		Screens.ParticleEmitter emitter = new Screens.ParticleEmitter(this);
		emitter.owner = owner;
		return emitter;
	}
}
