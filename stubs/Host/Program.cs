// Desktop host standing in for the Android head: starts the Xamarin.Forms platform stand-in.
using System;

namespace FoodJournal.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            FormsPlatform.Init();
            Console.WriteLine("host ready");
        }
    }
}
