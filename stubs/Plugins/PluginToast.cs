// Stand-in for the Plugin.Toast package, which NuGet does not serve here: the toast is written to
// the console.
using System;
using Plugin.Toast.Abstractions;

namespace Plugin.Toast.Abstractions
{
    public enum ToastLength
    {
        Short,
        Long,
    }
}

namespace Plugin.Toast
{
    public class ToastPopUp
    {
        public void ShowToastMessage(string message, ToastLength length)
        {
            Console.WriteLine("Toast: " + message);
        }
    }

    public static class CrossToastPopUp
    {
        public static ToastPopUp Current { get; } = new ToastPopUp();
    }
}
