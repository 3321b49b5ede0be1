using System.Windows;
using ixrinia.Designer;
using ixrinia.Utilities;

namespace ixrinia.Designer
{
}
