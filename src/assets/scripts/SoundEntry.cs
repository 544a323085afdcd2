/*
 * Pairs a name with an audio clip, serializable so Unity can store it.
 */
using System;
using UnityEngine;

[Serializable]
public struct SoundEntry
{
  public string name;
  public AudioClip clip;
}
