using System.Windows.Controls;

namespace AlsaLia.App.Controls;

public class AnimatedContentControl : ContentControl
{
    protected override void OnContentChanged(object oldContent, object newContent)
    {
        base.OnContentChanged(oldContent, newContent);
        // Skip while not loaded (initial construction) so the children don't sit at Opacity=0
        // until something finally triggers a layout pass.
        if (newContent is not null && IsLoaded)
            Infrastructure.Motion.PlayEnter(this, offsetY: 12, ms: 260, delayMs: 0);
    }
}
