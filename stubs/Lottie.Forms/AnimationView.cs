// Stand-in for Lottie.Forms (Lottie animation player): keeps its settings, renders and plays nothing.
using System;
using Xamarin.Forms;

namespace Lottie.Forms
{
    public enum RepeatMode { Restart = 1, Reverse = 2, Infinite = 3 }

    public class AnimationView : View
    {
        /// <summary>
        /// Plain properties here, not bindable properties as in Lottie.Forms.
        /// </summary>
        public string Animation { get; set; }
        public bool AutoPlay { get; set; }
        public RepeatMode RepeatMode { get; set; } = RepeatMode.Restart;
        public bool CacheComposition { get; set; }

#pragma warning disable CS0067 // nothing plays, so no animation finishes
        public event EventHandler OnFinishedAnimation;
#pragma warning restore CS0067

        public void PlayMinAndMaxFrame(int minFrame, int maxFrame) { }
        public void StopAnimation() { }
    }
}
