/*
 * Starts a fresh Phone for each test, drives the app with text commands and checks the screen text
 * each command returns. Camera steps hand the host the path of the EAN-13 image. HasLine looks for
 * that code's row on the screen, so the tests cover scanning, pausing and resuming.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Droid.Tests
{
    // The phone app through its Android head on the stand-in host, as a user drives it.
    public class PhoneTests
    {
        [Fact]
        public void AppStartsOnTheScanListsPage()
        {
            using (var phone = new Phone())
            {
                // The toolbar and the From and To pickers appear on the first screen, before any
                // input is sent.
                Assert.Contains("(toolbar) [export64] [search64] [plus64]", phone.Screen);
                Assert.Contains("(pick) From = ", phone.Screen);
                Assert.Contains("(pick) To = ", phone.Screen);
            }
        }

        /// <summary>
        /// True when some screen line holds "| 4006381333931 |", the code of the test image.
        /// </summary>
        static bool HasLine(string screen) => Phone.Row(screen, "4006381333931") != null;

        [Fact]
        public void CameraScanAddsALineToANewScanList()
        {
            using (var phone = new Phone())
            {
                // Opening a new list starts the phone camera, which sees nothing until an image is
                // given.
                Assert.Contains("(camera) sees nothing", phone.OpenNewScanList("Shelf A"));

                var scanned = phone.Send("camera " + Phone.Ean13);
                Assert.Contains("(drawn) text \"4006381333931\"", scanned);
                Assert.Contains("(sound) beep07.mp3", scanned);
                Assert.Contains(scanned.Split('\n'), l => l.StartsWith("* ") && l.Contains("| 4006381333931 |"));

                phone.Send("camera");
                // Back on the lists page, the title carries (1) for the one line scanned.
                Assert.Contains("(1)Shelf A", phone.Send("back"));
                Assert.True(HasLine(phone.Send("tap Shelf A")));
            }
        }

        [Fact]
        public void ExitButtonClosesTheCamera()
        {
            using (var phone = new Phone())
            {
                phone.OpenNewScanList("Shelf B");
                var closed = phone.Send("tap exitButton");
                Assert.DoesNotContain("(camera)", closed);
                Assert.False(HasLine(phone.Send("camera " + Phone.Ean13)));
            }
        }

        [Fact]
        public void ScanningPausesWhileAPopupIsOpen()
        {
            using (var phone = new Phone())
            {
                phone.OpenNewScanList("Shelf C");
                phone.Send("tap Sort");
                // While the Sort popup is open the image adds no line; after Cancel the same image
                // adds it.
                Assert.False(HasLine(phone.Send("camera " + Phone.Ean13)));
                phone.Send("tap Cancel");
                phone.Send("camera");
                Assert.True(HasLine(phone.Send("camera " + Phone.Ean13)));
            }
        }

        [Fact]
        public void CancellingTheSortDialogKeepsTheSortInForce()
        {
            using (var phone = new Phone())
            {
                phone.OpenNewScanList("Shelf E");
                phone.Send("tap Sort");
                phone.Send("tick BarcodeDesc");
                // The second Sort tap applies the ticked order, so Cancel on the reopened dialog
                // must leave it ticked.
                phone.Send("tap Sort");
                phone.Send("tap Cancel");
                Assert.Contains("(o) BarcodeDesc", phone.Send("tap Sort"));
            }
        }

        [Fact]
        public void WithoutContinuousScanningTheCameraStopsAfterACodeUntilScanIsTapped()
        {
            // With IsScannerCoutinue=False the camera turns off after one code, and Scan turns it
            // on again, seeing the same image.
            using (var phone = new Phone("IsScannerCoutinue=False"))
            {
                phone.OpenNewScanList("Shelf D");
                var scanned = phone.Send("camera " + Phone.Ean13);
                Assert.True(HasLine(scanned));
                Assert.Contains("(camera off)", scanned);
                Assert.Contains("(camera) sees ean13.png", phone.Send("tap Scan"));
            }
        }
    }
}
