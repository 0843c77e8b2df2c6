// Stand-in for Unity's audio and particle components and the inspector attribute. Audio is a device:
// an AudioSource keeps its settings and Play / PlayOneShot play nothing.
using System;

namespace UnityEngine
{
	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float volume = 1f;
		public float pitch = 1f;

		public void Play ()
		{
		}

		public void PlayOneShot (AudioClip clip, float volumeScale)
		{
		}
	}

	public class ParticleSystem : Component
	{
		public float emissionRate;
	}

	[AttributeUsage (AttributeTargets.Field)]
	public class HideInInspector : Attribute
	{
	}
}
