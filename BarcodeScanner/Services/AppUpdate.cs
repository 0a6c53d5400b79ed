/*
 * Checks whether the installed app is current by fetching a plain-text version number for the
 * running platform and comparing it with the installed version. When the published number is
 * higher, it asks the platform's IOpenStoreService, found through DependencyService, to open the
 * store and returns false. Otherwise, and on any failure, it returns true. Android and iOS run
 * identical steps against different files, and other platforms make no request.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using BarcodeScanner.Interfaces;
using ExcelDataReader;
using Plugin.BLE.Abstractions.Exceptions;
using BarcodeScanner.Models.Response;
using BarcodeScanner.Models;
using BarcodeScanner.Helpers;
using System.Net.Http;
using static System.Net.Mime.MediaTypeNames;

namespace BarcodeScanner.Services
{
    public class AppUpdate
    {
        /// <summary>
        /// 최신버전 업데이트 정보 조회
        /// </summary>
        public async static Task<bool> Run()
        {
            // true means no update is pending; it stays true on other platforms, on network or
            // parse errors, and when the versions are equal.
            bool result = true;
            /// <summary>안드로이드 버전 점검</summary>
            if (Device.RuntimePlatform == "Android")
            {
                using (HttpClient client = new HttpClient())
                {
                    try
                    {
                        // The body must be only a version string such as 1.2.3; other text, like a
                        // leading v, makes the Version constructor throw, and the catch leaves
                        // result true.
                        string url = $"https://updates.example/barcode/BarcodeScanner/android.txt";
                        var httpResponse = await client.GetAsync(new Uri(url));
                        // A non-success status throws here, skips the comparison and leaves result
                        // true.
                        httpResponse.EnsureSuccessStatusCode();

                        // Version compares part by part as numbers, so 1.10 counts as newer than
                        // 1.9 even though it sorts lower as text.
                        var vCurrent = new Version(await httpResponse.Content.ReadAsStringAsync());
                        var vThis = new Version(VersionTracking.CurrentVersion);

                        /// <summary>버전이 서버버전이 현재버전보다 높으면 스토어 업데이트 확인화면으로</summary>
                        if (vCurrent > vThis)
                        {
                            /// <summary>스토어 오픈 화면 호출</summary>
                            DependencyService.Get<IOpenStoreService>().OpenStore();
                            // This is reached only after OpenStore returns; if no
                            // IOpenStoreService is registered, Get returns null, the call throws
                            // and result stays true.
                            result = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        var attributes = new Dictionary<string, string>
                        {
                            { "AppUpdate",  "GetVersionServer"}
                        };
                    }
                }
            }
            /// <summary>IOS 버전 점검</summary>
            else if (Device.RuntimePlatform == "iOS")
            {
                using (HttpClient client = new HttpClient())
                {
                    try
                    {
                        // These are the same steps as the Android branch, against the iOS file, so
                        // a change to one branch must be mirrored in the other.
                        string url = $"https://updates.example/barcode/BarcodeScanner/ios.txt";
                        var httpResponse = await client.GetAsync(new Uri(url));
                        httpResponse.EnsureSuccessStatusCode();

                        var vCurrent = new Version(await httpResponse.Content.ReadAsStringAsync());
                        var vThis = new Version(VersionTracking.CurrentVersion);

                        /// <summary>버전이 서버버전이 현재버전보다 높으면 스토어 업데이트 확인화면으로</summary>
                        if (vCurrent > vThis)
                        {
                            /// <summary>스토어 오픈 화면 호출</summary>
                            DependencyService.Get<IOpenStoreService>().OpenStore();
                            result = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        var attributes = new Dictionary<string, string>
                        {
                            { "AppUpdate",  "GetVersionServer"}
                        };
                    }
                }
            }
            return result;
        }
    }
}
