using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using static Java.Interop.JniEnvironment;


using DorneLio.Core.Config;
using DorneLio.Core.Contracts;

namespace DorneLio.Droid.Interactor
{
    public class EmailCredInteractor
    {
        //Takes a URI and extracts the guid from within
        public static string ExtractGuid(Android.Net.Uri data)
        {
            System.Console.WriteLine("Gatt Restart: " + data.ToString());
            return data.ToString().Split("?")[1];
        }
        //Takes the guid as a string and splits it into an array
        public static string[] GuidToArray(string guid)
        {
            return guid.Split("-");
        }
    }

}
