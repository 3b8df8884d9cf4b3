/*
 * Provides small frame-driven animations that advance only when their Update is called with
 * elapsed time. The static factories build single actions, timed interpolations, sequences and
 * concurrent groups, and these can be nested freely because a queue or parallel group holds plain
 * Animator children. Update forwards to UpdateImpl only while HasEnded is false, so an animator
 * that has finished ignores further updates. Callers poll HasEnded after each update to know when
 * to drop the animator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evrerel
{
    public abstract class Animator
    {
        public abstract bool HasEnded { get; }
        protected abstract void UpdateImpl(float deltaTime);

        public void Update(float deltaTime)
        {
            if (!HasEnded)
                UpdateImpl(deltaTime);
        }

        public static Animator Single(Action action)
        {
            return new SingleAnimator(action);
        }

        /// <summary>
        /// Speed is in value units per second, so Lerp(1, 0, 10, ...) reaches 0 after 0.1 s of
        /// accumulated time.
        /// </summary>
        public static Animator Lerp(float x0, float x1, float speed, Action<float> action)
        {
            return new LerpAnimator(x0, x1, speed, action);
        }

        /// <summary>
        /// An empty queue or parallel group reports HasEnded at once and never runs anything.
        /// </summary>
        public static Animator Queue(params Animator[] animators)
        {
            return new QueueAnimator(animators);
        }

        public static Animator Parallel(params Animator[] animators)
        {
            return new ParallelAnimator(animators);
        }
    }

    class LerpAnimator : Animator
    {
        float _x0;
        float _x1;
        float _currentTime;
        float _duration;
        /// <summary>
        /// Keeps a zero-duration lerp from counting as ended before its first update, so the action
        /// is still called once with x1.
        /// </summary>
        bool _updated;
        Action<float> _action;

        public LerpAnimator(float x0, float x1, float speed, Action<float> action)
        {
            _x0 = x0;
            _x1 = x1;
            _currentTime = 0;
            // Speed is units per second: going from 1 to 0 at speed 10 takes 0.1 s. A speed of 0
            // gives an infinite duration, and equal x0 and x1 give zero duration, ending on the
            // first update, which still reports x1.
            _duration = Math.Abs(x0 - x1) / speed;
            _action = action;
        }

        public override bool HasEnded 
        { 
            get { return _updated && _currentTime >= _duration; } 
        }

        protected override void UpdateImpl(float deltaTime)
        {
            _currentTime += deltaTime;
            _updated = true;
            // With x0 = 0, x1 = 1 and duration 0.1, an update of 0.05 s passes 0.5; once time
            // reaches the duration the exact end value is passed rather than an interpolated one.
            _action(HasEnded ? _x1 : Mathf.Lerp(_x0, _x1, _currentTime / _duration));
        }
    }

    class SingleAnimator : Animator
    {
        bool _hasEnded;
        Action _action;

        public SingleAnimator(Action action)
        {
            _hasEnded = false;
            _action = action;
        }

        public override bool HasEnded 
        { 
            get { return _hasEnded; } 
        }

        protected override void UpdateImpl(float deltaTime)
        {
            // Marked as ended before the action runs, so this animator fires exactly once.
            _hasEnded = true;
            _action();
        }
    }

    class QueueAnimator : Animator
    {
        Animator[] _animators;
        int _currentAnimatorIndex;

        public QueueAnimator(params Animator[] animators)
        {
            _animators = animators;
            _currentAnimatorIndex = 0;
        }

        public override bool HasEnded 
        { 
            get { return _currentAnimatorIndex >= _animators.Length; } 
        }

        /// <summary>
        /// Only one child advances per update, and the whole deltaTime goes to it even if that
        /// child ends partway through; the next child starts on the following update.
        /// </summary>
        protected override void UpdateImpl(float deltaTime)
        {
            CurrentAnimator.Update(deltaTime);
            if (CurrentAnimator.HasEnded)
                _currentAnimatorIndex++;
        }

        Animator CurrentAnimator 
        { 
            get { return _animators[_currentAnimatorIndex]; } 
        }
    }

    class ParallelAnimator : Animator
    {
        Animator[] _animators;

        public ParallelAnimator(params Animator[] animators)
        {
            _animators = animators;
        }

        public override bool HasEnded 
        { 
            // Children that have ended are skipped by their own Update, so the group keeps
            // updating the rest until every child has ended.
            get { return _animators.All(x => x.HasEnded); }
        }

        protected override void UpdateImpl(float deltaTime)
        {
            foreach (Animator animator in _animators)
                animator.Update(deltaTime);
        }
    }
}
