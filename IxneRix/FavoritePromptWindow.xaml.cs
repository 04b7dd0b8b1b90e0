/*
 * Shows a small prompt window that closes itself once the animation handled by
 * CloseAnimationCompleted finishes.
 */
#region

using System;
using System.Windows;

#endregion

namespace IxneRix
{
    //右键上方工具条“归类到最爱”选项生成以下小窗口
    public partial class FavoritePromptWindow
    {
        public FavoritePromptWindow()
        {
            InitializeComponent();
        }

        private void CloseAnimationCompleted(object sender, EventArgs e)
        {
            Close();
        }
    }
}
