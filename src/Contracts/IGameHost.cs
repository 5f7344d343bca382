/*
 * Declares the host contract that game code queries for shared state: fonts, effects, colors, a
 * transform, scale, speed and volume, named assets, settings and paths, random helpers, and
 * lifecycle calls such as Pause, Resume, Stop, Reset and SetLevel. Assets come back in two shapes,
 * ModelAsset by name and MeshNode by name or by index. The interface itself imposes no order of
 * calls; that rests with each implementation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Support;

namespace Contracts
{
  public interface IGameHost
  {
    [System.Runtime.CompilerServices.SpecialName]
    bool IsReady();

    [System.Runtime.CompilerServices.SpecialName]
    AudioManager Screen();

    ModelAsset FindAsset(string name);

    MeshNode FindSlot(int index);

    int ReadyCount();

    /// <summary>
    /// The default AnimationData.Type.Idle is compiled into each caller, so changing it affects only
    /// recompiled callers.
    /// </summary>
    MeshNode CreateAsset(string name, AnimationData.Type type = AnimationData.Type.Idle);

    ModelAsset LoadModel(string name);

    Discord.Entry LoadSettings(string name);

    Color ColorAt(int index);

    [System.Runtime.CompilerServices.SpecialName]
    SpriteFont Font();

    [System.Runtime.CompilerServices.SpecialName]
    SpriteFont TitleFont();

    [System.Runtime.CompilerServices.SpecialName]
    SpriteFont SmallFont();

    [System.Runtime.CompilerServices.SpecialName]
    SpriteFont LargeFont();

    [System.Runtime.CompilerServices.SpecialName]
    SpriteFont MonoFont();

    [System.Runtime.CompilerServices.SpecialName]
    float Scale();

    AnimationCache GetAnimationCache();

    Statistics.Tile LoadEntries(string name);

    /// <summary>
    /// Takes any System.Array and returns object, so the caller must cast the result back to the
    /// array's element type.
    /// </summary>
    object PickRandom(System.Array values);

    float NextAngle();

    float Speed();

    [System.Runtime.CompilerServices.SpecialName]
    Matrix Transform();

    [System.Runtime.CompilerServices.SpecialName]
    float Volume();

    /// <summary>
    /// The dictionary is keyed by Binding, whose Option3, Option3Alias and Option3Again share the
    /// value 3 and so address one entry.
    /// </summary>
    Dictionary<Binding, Statistics.Tile> GetGroups(string name);

    void Reset();

    void SetLevel(int level);

    /// <summary>
    /// The declared result is Profiles.Loader for every Type argument, so a caller that wants a
    /// more specific type must cast.
    /// </summary>
    Profiles.Loader GetService(Type type);

    [System.Runtime.CompilerServices.SpecialName]
    Effect Effect();

    [System.Runtime.CompilerServices.SpecialName]
    Effect PostEffect();

    [System.Runtime.CompilerServices.SpecialName]
    Color Tint();

    [System.Runtime.CompilerServices.SpecialName]
    Color ClearColor();

    void Pause();

    void Resume();

    void Stop();

    [System.Runtime.CompilerServices.SpecialName]
    List<Discord.Entry> Layers();

    Protocols.Strings.Instance[] Meshes();

    SpriteAnimation FindNode(string name);

    string GetPath(string name);

    /// <summary>
    /// fallback defaults to null; like CreateAsset's default, that null is fixed at each call site
    /// when the caller is compiled.
    /// </summary>
    Resolved LoadOrDefault(string name, string fallback = null);
  }
}
