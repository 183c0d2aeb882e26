/*
 * Separator label that shows the given "and" or "or" text between two credential columns.
 */
using System.Windows;
using System.Windows.Controls;

namespace Wave.Library.AuthCollect
{
    public partial class And_Or : UserControl
    {
        public  And_Or(string AorO)
        {
            InitializeComponent();
            TextAO.Text = AorO;
        }
    }
}
