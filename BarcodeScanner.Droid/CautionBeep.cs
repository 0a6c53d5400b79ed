/*
 * Plays a short warning sound from an app asset through a new MediaPlayer; if the sound cannot be
 * played, the error is only logged.
 */
using System;
using Android.Media;
using BarcodeScanner.Droid;
using BarcodeScanner.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(CautionBeep))]
namespace BarcodeScanner.Droid
{
    // Beeps to warn the user (double scans, quantities over the instructed one).
    public class CautionBeep : ICautionBeep
    {
        public void Play()
        {
            try
            {
                var file = Android.App.Application.Context.Assets.OpenFd("beep07.mp3");
                var player = new MediaPlayer();
                // The asset sits inside the app package, so the offset and length pick its bytes
                // out of the package's file descriptor.
                player.SetDataSource(file.FileDescriptor, file.StartOffset, file.Length);
                // The descriptor can be closed here because SetDataSource has already been given
                // it.
                file.Close();
                player.Prepare();
                player.Start();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }
    }
}
