using System;
using Android.Gms.Vision;
using Android.Util;
using Android.Hardware;
using Java.Lang.Reflect;

namespace BarcodeScanner.Droid
{
    public class CameraInfo
    {
        // Return the currently open camera.
        // Requires reflection and use of a deprecated constructor, as this method is not provided by the vision library.
        [Obsolete]
        public static Android.Hardware.Camera GetCamera(CameraSource cameraSource)
        {
            var cameraSourceObject = Android.Runtime.Extensions.JavaCast<Java.Lang.Object>(cameraSource);

            var fields = cameraSourceObject.Class.GetDeclaredFields();
            foreach (var field in fields)
            {
                if (field.Type.CanonicalName.Equals("android.hardware.Camera", StringComparison.OrdinalIgnoreCase))
                {
                    field.Accessible = true;
                    return (Camera)field.Get(cameraSourceObject);
                }
            }

            return null;
        }
    }
}
