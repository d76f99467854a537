/*
 * Serializable entry that pairs an animation with one to play after it, plus a time offset.
 */
using UnityEngine;
using UnityHelpers;
using System;

namespace Galnovia.AnimEngine
{
    [Serializable]
    public class UIAnimationData
    {
        public UIAnimation animation;
        public UIAnimation playAfter;
        public float offset;
    }
}
