/*
 * Keeps audio sources on one shared object: a base source created in Awake, plus extra sources
 * added on request, which are all destroyed whenever the active scene changes.
 */
using System.Collections.Generic;
using Dravinor.Base;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dravinor
{
    public class AudioSourceSingleton : SingletonBehaviour<AudioSourceSingleton>
    {
        readonly List<AudioSource> additionalAudioSources =
            new List<AudioSource>();

        public bool IsOriginalAudioSourceUsed { get; private set; }

        AudioSource originalAudioSource;

        public AudioSource OriginalAudioSource
        {
            get
            {
                // Reading the source marks it as used, and the flag stays set until the next scene
                // change resets it.
                IsOriginalAudioSourceUsed = true;
                return originalAudioSource;
            }
            private set => originalAudioSource = value;
        }

        protected override void Awake()
        {
            base.Awake();

            OriginalAudioSource = gameObject.AddComponent<AudioSource>();

            // Each scene switch destroys the extra sources and clears the list, while the base
            // source survives.
            SceneManager.activeSceneChanged += (_, _) =>
            {
                foreach (var audioSource in additionalAudioSources) Destroy(audioSource);
                additionalAudioSources.Clear();
                IsOriginalAudioSourceUsed = false;
            };
        }

        public AudioSource AddAdditionalAudioSource()
        {
            var newAudioSource = gameObject.AddComponent<AudioSource>();
            additionalAudioSources.Add(newAudioSource);
            return newAudioSource;
        }
    }
}
