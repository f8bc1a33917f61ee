// Example: resolves an exported part through the ServiceLocator and prints its result for each argument.
using System;
using System.ComponentModel.Composition;
using Dorbevio.API.Utilities.ServiceLocator;

namespace Dorbevio.Example
{
    public interface IReverser
    {
        string Reverse(string text);
    }

    /// <summary>
    /// The Export attribute registers this class under the IReverser contract, which is how the
    /// test's GetInstance&lt;IReverser&gt;() call returns a Reverser.
    /// </summary>
    [Export(typeof(IReverser))]
    public class Reverser : IReverser
    {
        public string Reverse(string text)
        {
            // Reverses the string one char at a time, so "abc" becomes "cba".
            char[] chars = text.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            // The part is resolved once, before the loop, so one instance serves every argument.
            IReverser reverser = ServiceLocator.GetInstance<IReverser>();
            foreach (string arg in args)
            {
                Console.WriteLine(reverser.Reverse(arg));
            }
        }
    }
}
