/*
 * Suggests component names made of the type name plus a number, and accepts every name without
 * checks. The numbers already used in the container decide the result: the gap below the lowest
 * one is filled first, otherwise numbering continues past the highest.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics;

namespace Veldevik.FormDesigner.WinForms
{
    public sealed class NameCreationService : INameCreationService
    {
        public string CreateName(IContainer container, Type type)
        {
            if (container is null)
                return null;

            int minNameIndex = int.MaxValue;
            int maxNameIndex = int.MinValue;
            int componentsCount = 0;

            // Components of exactly this type count, as does any component whose name starts
            // with the type name.
            string className = type.Name;
            foreach (Component component in container.Components)
            {
                if (component.GetType() == type || component.Site.Name.StartsWith(className))
                {
                    componentsCount++;
                    string name = component.Site.Name;
                    if (name.StartsWith(className))
                    {
                        try
                        {
                            // A suffix that is not an integer throws and is only traced. The
                            // component still counts toward componentsCount.
                            int nameIndex = int.Parse(name.Substring(className.Length));
                            if (nameIndex < minNameIndex)
                                minNameIndex = nameIndex;
                            if (nameIndex > maxNameIndex)
                                maxNameIndex = nameIndex;
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(ex.ToString());
                        }
                    }
                }
            }

            // An empty container, or one with no matching component, gives the type name plus 1.
            if (componentsCount == 0)
                return className + "1";

            // Example: Button3 and Button5 give a minimum of 3, so Button2. Button1 and Button2
            // give a minimum of 1, so maximum + 1 = Button3. If there are matches but none has a
            // numeric suffix, the minimum stays int.MaxValue and is set to 2, giving Button1.
            if (minNameIndex > 1)
            {
                if (minNameIndex == int.MaxValue)
                    minNameIndex = 2;

                return className + (minNameIndex - 1).ToString();
            }

            return className + (maxNameIndex + 1).ToString();
        }

        public bool IsValidName(string name) => true;

        public void ValidateName(string name)
        {
        }
    }
}
