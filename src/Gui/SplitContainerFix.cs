using System.Windows.Forms;
using System.Drawing;

namespace PassKeeper.Gui
{
    // Even though the MSDN documentation says Panel2MinSize can be set to whatever
    // the designer wants, it will internally throw an exception if Panel2MinSize cannot
    // be respected. This container caches the value until a size has been set, so
    // the constraint is only applied once it can be respected.
    public class SplitContainerFix : SplitContainer
    {
        private int _panel2MinSize;
        private bool _isSized;

        public SplitContainerFix()
        {
            _isSized = false;
            // Start from the base default so the getter reports a value before the first sizing.
            _panel2MinSize = base.Panel2MinSize;
        }

        /// <summary>
        /// Hides the base property. Only assignments through a SplitContainerFix reference are
        /// cached.
        /// </summary>
        public new int Panel2MinSize
        {
            get
            {
                // before the form is shown, there is no way to check
                // the minimum width of the panel and not run into
                // exceptions, so we cache the value.
                if (_isSized)
                {
                    return base.Panel2MinSize;
                }
                return _panel2MinSize;
            }
            set
            {
                if (_isSized)
                {
                    base.Panel2MinSize = value;
                }
                else
                {
                    _panel2MinSize = value;
                }
            }
        }

        /// <summary>
        /// Hides Control.Size. Only assignments through this type's Size apply the cached minimum.
        /// </summary>
        public new Size Size
        {
            get
            {
                return base.Size;
            }
            set
            {
                base.Size = value;
                // it is not possible to determine constraints until some
                // size has been set for the controls. Since we can't
                // really change the minimum width after it is set, this
                // code only executes once.
                if (!_isSized)
                {
                    _isSized = true;
                    // A cached value of 0 or less is not applied, so the base minimum stays.
                    if (_panel2MinSize > 0)
                    {
                        base.Panel2MinSize = _panel2MinSize;
                    }
                }
            }
        }
    }
}
