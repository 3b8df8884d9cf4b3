/*
 * Extends TextButton with animated transitions between store button states. SwitchState either
 * applies a state at once or builds an Animator queue that fades the text out, changes the border
 * or width, swaps caption and icon, then fades the text in. Unity's per-frame Update drives that
 * animator and drops it when ended, and clicks are ignored while one is running.
 */
using System;
using System.Collections.Generic;
using Evrerel;

namespace Evrerel.Interface
{
    public class StoreActionButton : TextButton
    {
        public Action<StoreActionButton> Clicked;
        StoreActionButtonState state;
        Animator _animator;

        public override void Awake()
        {
            base.Awake();
            OnButtonClick = _ => OnClick();
            state = StoreActionButtonState.Undefined;
        }

        void Update()
        {
            if (IsAnimating)
            {
                // Frame time from Unity drives the animator, so each 10-units-per-second fade
                // takes about 0.1 s.
                _animator.Update(UnityEngine.Time.deltaTime);
                if (_animator.HasEnded)
                    _animator = null;
            }
        }

        void OnClick()
        {
            if (Clicked != null && !IsAnimating)
                Clicked(this);
        }

        public void SwitchState(StoreEntry se, bool immediately)
        {
            string newTitle = StoreUtils.GetButtonCaption(se);
            StoreActionButtonState newState = se.ButtonState;

            // A running animation is run to its end before the new state is applied. A queue
            // finishes one step per update, so it is updated until it has ended.
            if (_animator != null)
            {
                while (!_animator.HasEnded)
                    _animator.Update(float.MaxValue);
                _animator = null;
            }

            // Without a change of state there is nothing to animate, so the values are set
            // directly.
            if (immediately || state == newState)
            {
                state = newState;
                Text = newTitle;
                TextAlpha = 1;
                BorderAlpha = state != StoreActionButtonState.Wait ? 1 : 0;
                // The icon shows only in the Buy state and only when the unlock mode is not Buy.
                IsIconActive = UnlockMode != UnlockMode.Buy && state == StoreActionButtonState.Buy;
                Width = GetDesiredWidth(newState, newTitle);
                return;
            }

            _animator = Animator.Queue(
                Animator.Lerp(TextAlpha, 0, 10, x => TextAlpha = x),
                GetBorderAnimator(state, newState, newTitle),
                Animator.Single(() => 
                    {
                        Text = newTitle;
                        // Reads state when the step runs, by which time it already holds the new
                        // state assigned below.
                        IsIconActive = UnlockMode != UnlockMode.Buy && state == StoreActionButtonState.Buy;
                        TextAlpha = 0;
                    }),
                Animator.Lerp(0, 1, 10, x => TextAlpha = x));

            state = newState;
        }

        /// <summary>
        /// Called from SwitchState before state is reassigned, so fromState is the old state.
        /// </summary>
        Animator GetBorderAnimator(StoreActionButtonState fromState, StoreActionButtonState toState, string toTitle)
        {
            if (toState == StoreActionButtonState.Wait)
            {
                return Animator.Lerp(1, 0, 10, x => BorderAlpha = x);
            }
            else if (fromState == StoreActionButtonState.Wait)
            {
                return Animator.Queue(
                    Animator.Single(() => Width = GetDesiredWidth(toState, toTitle)),
                    Animator.Lerp(0, 1, 10, x => BorderAlpha = x));
            }
            else
            {
                // Width changes at 100 units per second, so going from 80 to 120 takes 0.4 s.
                return Animator.Lerp(Width, GetDesiredWidth(toState, toTitle), 100, x => Width = x);
            }
        }

        bool HasIconForState(StoreActionButtonState state)
        {
            // Width counts the icon for the Buy state whenever an icon sprite exists, whatever the
            // unlock mode.
            return HasIcon && state == StoreActionButtonState.Buy;
        }

        float GetDesiredWidth(StoreActionButtonState state, string title)
        {
            return GetDesiredWidth(title, HasIconForState(state));
        }

        bool IsAnimating
        {
            get { return _animator != null; }
        }
    }
}
