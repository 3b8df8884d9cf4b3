/*
 * Keeps the open, opening and closing state of a screen panel and drives its slide-in or fade-in
 * look. The flags change through WillOpen, DidOpen, WillClose and DidClose, and DidClose puts all
 * of them back to false. The horizontal anchor picks the behaviour: left and right panels slide by
 * moving a border, full-screen panels fade through alpha, and custom panels get none of this.
 * Close goes through the owning manager, so a panel with no owner cannot close itself.
 */
#pragma warning disable 0414
using UnityEngine;

#pragma warning restore 0414

namespace Evrerel.Interface
{
    public abstract class Panel : Control
    {
        /// <summary>
        /// Close passes the panel to this manager; OnDestroy sets it back to null.
        /// </summary>
        private IPanelManager _owner;
        public IPanelManager Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        //
        // Открыта или закрыта панель.
        protected bool _isOpen = false;

        /// <summary>
        /// Opening and closing are separate from _isOpen, so the panel is not reported open until
        /// DidOpen runs.
        /// </summary>
        protected bool _isOpening = false;
        protected bool _isClosing = false;

        public bool IsOpen()
        {
            return _isOpen;
        }

        public bool IsOpening => _isOpening;

        public bool IsClosing => _isClosing;

        // Вызывается в самом начале появления этой панели.
        public virtual void WillOpen()
        {
            // The size is set first, then the look is reset to progress 0, so a side panel starts
            // a full width off screen and a full panel starts at alpha 0.
            InitSize();
            InitAppearance();
            _isOpening = true;
        }
        // Вызывается уже после закрытия всех панелей, к тому времени, когда текущая уже полностью проявилась.
        public virtual void DidOpen()
        {
            _isOpening = false;
            _isOpen = true;
        }
        // Вызывается в начале исчезания панели.
        public virtual void WillClose()
        {
            _isClosing = true;
        }
        // Вызывается в тот момент, когда панель уже полностью скрылась с экрана.
        public virtual void DidClose()
        {
            // All three flags are cleared, so a close that cuts off an opening still leaves the
            // panel closed and idle.
            _isOpening = false;
            _isOpen = false;
            _isClosing = false;
        }
        // Закрыть панель.
        public virtual void Close()
        {
            // No flag is changed here, and with no owner the call does nothing.
            if (_owner != null)
                _owner.Close(this);
        }

        // Возвращает, открывается ли панель от левого или от правого края экрана.
        public enum PanelAnchorType
        {
            Left,
            Right,
            Full,
            Custom
        };
        public virtual PanelAnchorType PanelAnchorX
        {
            get
            {
                // Only the horizontal anchor at index 0 is read; any value other than the three
                // listed gives Custom.
                switch (Anchor[0])
                {
                    case anchor.BOTH_SIDE:
                        return PanelAnchorType.Full;
                    case anchor.MIN_SIDE:
                        return PanelAnchorType.Left;
                    case anchor.MAX_SIDE:
                        return PanelAnchorType.Right;
                }

                return PanelAnchorType.Custom;
            }
        }

        public virtual RectInfo[] Rects()
        {
            // A Custom anchor leaves this null, so callers receive null rather than an empty
            // array.
            RectInfo[] rects = null;
            switch (PanelAnchorX)
            {
                case PanelAnchorType.Left:
                {
                    // BorderMin.x is negative while the panel slides in, which shrinks the covered
                    // strip until progress reaches 1.
                    var w = (BorderMin.x * PixelScale + get_size(false).x);
                    rects = new[]
                    {
                        new RectInfo(0, 0, w, Display.main.renderingHeight, 1f)
                    };
                    break;
                }

                case PanelAnchorType.Right:
                {
                    var w = (BorderMax.x * PixelScale + get_size(false).x);
                    rects = new[]
                    {
                        new RectInfo(Display.main.renderingWidth - w, 0, w, Display.main.renderingHeight, 1f)
                    };
                    break;
                }

                case PanelAnchorType.Full:
                {
                    // Only the full-screen rectangle uses the current alpha; side rectangles
                    // always use 1.
                    rects = new[]
                    {
                        new RectInfo(0, 0, Display.main.renderingWidth,
                            Display.main.renderingHeight, alpha),
                    };
                    break;
                }
            }

            return rects;
        }


        public static float PanelWidth
        {
            get
            {
                var pixelScale = Utils.PixelScale(0);
                // For example, with defaultSize 320, pixel scale 2 and screen width 900: 640 >
                // 600, so this returns (int)(900 / 2) = 450, the whole screen width in unscaled
                // units.
                if (defaultSize * pixelScale > UnityEngine.Screen.width * fullScreenKoef)
                {
                    return (int)(UnityEngine.Screen.width / pixelScale);
                }

                return defaultSize;
            }
        }

        //
        // На панелях появления слева и справа
        // нас обычно интересуют координаты
        // прямоугольника вдоль горизонтальной оси,
        // поскольку по вертикали обычно у панели
        // нет никаких параметров.
        public virtual void InitSize()
        {
            var anchorX = PanelAnchorX;
            switch (anchorX)
            {
                case PanelAnchorType.Left:
                    // Only side panels get a fixed width; Full and Custom panels keep their design
                    // size.
                    DesignSize.x = PanelWidth;
                    break;
                case PanelAnchorType.Right:
                    DesignSize.x = PanelWidth;
                    break;
            }
        }

        public virtual void UpdateAppearanceProgress(float animationState)
        {
            var anchorX = PanelAnchorX;
            var width = PanelWidth;
            switch (anchorX)
            {
                case PanelAnchorType.Left:
                    // With width 320, progress 0 gives -320 (hidden), 0.5 gives -160 and 1 gives 0
                    // (fully shown).
                    BorderMin.x = (animationState - 1.0f) * width;
                    break;
                case PanelAnchorType.Right:
                    BorderMax.x = (animationState - 1.0f) * width;
                    break;
                case PanelAnchorType.Full:
                    alpha = animationState;
                    break;
            }
        }

        //
        // Нужно ли перерисовывать данную панель.
        //
        public virtual bool NeedRedraw(float animationState)
        {
            var anchorX = PanelAnchorX;
            switch (anchorX)
            {
                // Every named anchor returns false, so only Custom panels ask to be redrawn.
                case PanelAnchorType.Left:
                    return false;
                case PanelAnchorType.Right:
                    return false;
                case PanelAnchorType.Full:
                    return false;
            }

            return true;
        }

        //
        // Выполняется один раз при появлении этой панели
        //
        public virtual void InitAppearance()
        {
            UpdateAppearanceProgress(0);
        }

        /// <summary>
        /// This static is set once, from the device type.
        /// </summary>
        private static float defaultSize = Device.IsTablet ? 400 : 320;

        private static float fullScreenKoef = 2f / 3f;

        public virtual void OnDestroy()
        {
            Owner = null;
        }
    }
}
