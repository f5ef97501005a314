/*
 * Shows a method's two arguments in a Windows Forms message box and holds one integer property.
 */
using System.Windows.Forms;

namespace ExternalAssembly
{
    public class CustomClass
    {
        public void TestMethod(int firstParam, bool secondParam)
        {
            // The call blocks until the user closes the box.
            MessageBox.Show($"first param is {firstParam}, second param is {secondParam}");
        }

        public int TestProperty { get; set; }
    }
}
