/*
 * Wraps each cloud function the app uses in one async method that posts a request object and
 * returns a typed result object. Every method builds its address from the shared static base
 * address, takes the Team and AccessKey headers either from its argument or from stored Settings,
 * and hands everything to SendRequestAsync from BaseHttpService. Failures inside the request come
 * back as ordinary result objects: an ApiException keeps its status number and content, and any
 * other exception becomes code "99" with the exception message. The base address is set only when
 * Instance is read, so the methods depend on Instance having been read at least once.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using Xamarin.Forms;
using Xamarin.Essentials;
using BarcodeScanner.Models.Response;
using BarcodeScanner.Models.Request;

namespace BarcodeScanner.Services
{
    /// <summary>Azure 관련 기능모음</summary>
    public class AzureFunctionService : BaseHttpService
    {
        /// <summary>인스턴스</summary>
        private static readonly AzureFunctionService instance = new AzureFunctionService();
        /// <summary>Azure 서비스  URL</summary>
        private static Uri _baseUri;
        /// <summary>서비스 인스턴스</summary>
        public static AzureFunctionService Instance
        {
            // Each read rebuilds the shared base address from GlobalSetting.Instance.ApiUri, so a
            // changed setting takes effect on the next read; because the field is static, calls
            // through a reference obtained earlier also use the new value.
            get
            {
                // The Uri constructor throws on a value that is not an absolute URI, so a bad
                // setting fails here in the getter, not inside a service method.
                _baseUri = new Uri(GlobalSetting.Instance.ApiUri);
                // The same object is always returned; only the base address changes between reads.
                return instance;
            }
        }

        /// <summary>스캐너 DB 생성</summary>
        public async Task<HttpResult2> ScannerDbCreate(TeamInfo req, CancellationToken token)
        {
            // Azure Fcuntion를 호출
            var functionUri = new Uri(_baseUri, "/api/ScannerDbCreateFun?code=YOUR_FUNCTION_KEY");

            // The address is built before this block, so a missing base address throws to the
            // caller instead of being mapped to a result. Because the path starts with a slash, it
            // replaces any path in the base: a base ending in /v1/ still yields
            // /api/ScannerDbCreateFun on the same host and port.
            try
            {
                // The credentials come from the argument rather than Settings, so this call acts
                // for the team named in req even when Settings holds another team or none.
                var headers = new Dictionary<string, string> {
                    { "Team" , req.Team },
                    { "AccessKey" , req.AccessKey },
                };

                // The same TeamInfo object supplies the headers and is also sent as the body.
                var teamRes = await SendRequestAsync<HttpResult2>(functionUri, HttpMethod.Post, headers, req, token);
                return teamRes;
            }
            catch (ApiException ex)
            {
                // This catch must stay above the general one, because C# rejects a catch for a
                // derived type placed after its base. A status of 404 becomes Code "404", with the
                // content as Message.
                return new HttpResult2
                {
                    Code = ex.StatusCode.ToString(),
                    Message = ex.Content
                };
            }
            catch (Exception ex)
            {
                // Any other exception becomes Code "99". An ApiException whose status is 99 would
                // produce the same code, so "99" alone does not prove that no server status came
                // back.
                return new HttpResult2
                {
                    Code = "99",
                    Message = ex.Message
                };
            }
        }

        /// <summary>팀 관리자 조회</summary>
        public async Task<TeamAdminGetRes> GetTeamAdmin(TeamInfo req, CancellationToken token)
        {
            // Azure Fcuntion를 호출
            var functionUri = new Uri(_baseUri, "/api/TeamAdminGetFun?code=YOUR_FUNCTION_KEY");

            // This follows the same flow as the database call: headers come from the argument, the
            // argument is the body, and failures are mapped to Code and Message.
            try
            {
                var headers = new Dictionary<string, string> {
                    { "Team" , req.Team },
                    { "AccessKey" , req.AccessKey },
                };
                // On the failure paths below, only Code and Message are set on the returned
                // TeamAdminGetRes.
                var teamRes = await SendRequestAsync<TeamAdminGetRes>(functionUri, HttpMethod.Post, headers, req, token);
                return teamRes;
            }
            catch (ApiException ex)
            {
                return new TeamAdminGetRes
                {
                    Code = ex.StatusCode.ToString(),
                    Message = ex.Content
                };
            }
            catch (Exception ex)
            {
                return new TeamAdminGetRes
                {
                    Code = "99",
                    Message = ex.Message
                };
            }
        }
        
        /// <summary>팀 관리자 조회</summary>
        public async Task<TeamAdminGetRes> GetTeamAdmin2(TeamInfo req, CancellationToken token)
        {
            // Azure Fcuntion를 호출
            var functionUri = new Uri(_baseUri, "/api/TeamAdmin2GetFun?code=YOUR_FUNCTION_KEY");

            // This differs from GetTeamAdmin only in the function path; the request, headers and
            // result type are the same.
            try
            {
                var headers = new Dictionary<string, string> {
                    { "Team" , req.Team },
                    { "AccessKey" , req.AccessKey },
                };

                var teamRes = await SendRequestAsync<TeamAdminGetRes>(functionUri, HttpMethod.Post, headers, req, token);
                return teamRes;
            }
            catch (ApiException ex)
            {
                return new TeamAdminGetRes
                {
                    Code = ex.StatusCode.ToString(),
                    Message = ex.Content
                };
            }
            catch (Exception ex)
            {
                return new TeamAdminGetRes
                {
                    Code = "99",
                    Message = ex.Message
                };
            }
        }

        /// <summary>팀 관리자 변경</summary>
        public async Task<TeamAdminSetRes> SetTeamAdmin(TeamInfo req, CancellationToken token)
        {
            // Azure Fcuntion를 호출
            var functionUri = new Uri(_baseUri, "/api/TeamAdminSetFun?code=YOUR_FUNCTION_KEY");

            // The change of administrator also authenticates with the team and key carried in req,
            // not with Settings.
            try
            {
                var headers = new Dictionary<string, string> {
                    { "Team" , req.Team },
                    { "AccessKey" , req.AccessKey },
                };
                var teamRes = await SendRequestAsync<TeamAdminSetRes>(functionUri, HttpMethod.Post, headers, req, token);
                return teamRes;
            }
            catch (ApiException ex)
            {
                return new TeamAdminSetRes
                {
                    Code = ex.StatusCode.ToString(),
                    Message = ex.Content
                };
            }
            catch (Exception ex)
            {
                return new TeamAdminSetRes
                {
                    Code = "99",
                    Message = ex.Message
                };
            }
        }

        /// <summary>팀 사용자 조회</summary>
        public async Task<TeamUserGetRes> GetTeamUser(TeamInfo req, CancellationToken token)
        {
            // Azure Fcuntion를 호출
            var functionUri = new Uri(_baseUri, "/api/TeamUserGetFun?code=YOUR_FUNCTION_KEY");

            // The team users are listed with the credentials from the argument, like the other
            // TeamInfo calls above.
            try
            {
                var headers = new Dictionary<string, string> {
                    { "Team" , req.Team },
                    { "AccessKey" , req.AccessKey },
                };
                var teamRes = await SendRequestAsync<TeamUserGetRes>(functionUri, HttpMethod.Post, headers, req, token);
                return teamRes;
            }
            catch (ApiException ex)
            {
                return new TeamUserGetRes
                {
                    Code = ex.StatusCode.ToString(),
                    Message = ex.Content
                };
            }
            catch (Exception ex)
            {
                return new TeamUserGetRes
                {
                    Code = "99",
                    Message = ex.Message
                };
            }
        }

        /// <summary>바코드 Header 삭제 </summary>
        public async Task<BarcodeHeaderDelRes> DelBarcodeHeader(BarcodeHeaderDelReq req, CancellationToken token)
        {
            // Azure Fcuntion를 호출
            var functionUri = new Uri(_baseUri, "/api/BarcodeHeaderDelFun?code=YOUR_FUNCTION_KEY");

            try
            {
                // From here on, most calls read Team and AccessKey from Settings, so they act for
                // whichever team Settings holds when the dictionary is built; a null setting gives
                // a null header value, which the dictionary accepts.
                var headers = new Dictionary<string, string> {
                    { "Team" , Settings.Team},
                    { "AccessKey" , Settings.AccessKey },
                };
                // The request object is the body, and the team identity travels only in the
                // headers.
                var teamRes = await SendRequestAsync<BarcodeHeaderDelRes>(functionUri, HttpMethod.Post, headers, req, token);
                return teamRes;
            }
            catch (ApiException ex)
            {
                return new BarcodeHeaderDelRes
                {
                    Code = ex.StatusCode.ToString(),
                    Message = ex.Content
                };
            }
            catch (Exception ex)
            {
                return new BarcodeHeaderDelRes
                {
                    Code = "99",
                    Message = ex.Message
                };
            }
        }
        
        /// <summary>바코드 Header 조회 </summary>
        public async Task<BarcodeHeaderGetRes> GetBarcodeHeader(BarcodeHeaderGetReq req, CancellationToken token)
        {
            // Azure Fcuntion를 호출
            var functionUri = new Uri(_baseUri, "/api/BarcodeHeaderGetFun?code=YOUR_FUNCTION_KEY");

            try
            {
                // Settings is read at this point, so a change made to Settings after the call
                // starts does not affect this request.
                var headers = new Dictionary<string, string> {
                    { "Team" , Settings.Team},
                    { "AccessKey" , Settings.AccessKey },
                };
                var teamRes = await SendRequestAsync<BarcodeHeaderGetRes>(functionUri, HttpMethod.Post, headers, req, token);
                return teamRes;
            }
            catch (ApiException ex)
            {
                return new BarcodeHeaderGetRes
                {
                    Code = ex.StatusCode.ToString(),
                    Message = ex.Content
                };
            }
            catch (Exception ex)
            {
                return new BarcodeHeaderGetRes
                {
                    Code = "99",
                    Message = ex.Message
                };
            }
        }

        /// <summary>바코드 Header 작성 </summary>
        public async Task<BarcodeHeaderSetRes> SetBarcodeHeader(BarcodeHeaderSetReq req, CancellationToken token)
        {
            // Azure Fcuntion를 호출
            var functionUri = new Uri(_baseUri, "/api/BarcodeHeaderSetFun?code=YOUR_FUNCTION_KEY");

            try
            {
                // Saving a header uses the stored credentials and the same mapping of errors as
                // the query and delete calls.
                var headers = new Dictionary<string, string> {
                    { "Team" , Settings.Team },
                    { "AccessKey" , Settings.AccessKey },
                };
                var teamRes = await SendRequestAsync<BarcodeHeaderSetRes>(functionUri, HttpMethod.Post, headers, req, token);
                return teamRes;
            }
            catch (ApiException ex)
            {
                return new BarcodeHeaderSetRes
                {
                    Code = ex.StatusCode.ToString(),
                    Message = ex.Content
                };
            }
            catch (Exception ex)
            {
                return new BarcodeHeaderSetRes
                {
                    Code = "99",
                    Message = ex.Message
                };
            }
        }

        /// <summary>바코드Items-조회</summary>
        public async Task<BarcodeItemsGetRes> GetBarcodeItems(BarcodeItemsGetReq req, CancellationToken token)
        {
            // Azure Fcuntion를 호출
            var functionUri = new Uri(_baseUri, "/api/BarcodeItemsGetFun?code=YOUR_FUNCTION_KEY");

            try
            {
                // Items are fetched with the stored team credentials, and the request object
                // selects what is asked for.
                var headers = new Dictionary<string, string> {
                    { "Team" , Settings.Team},
                    { "AccessKey" , Settings.AccessKey },
                };
                var teamRes = await SendRequestAsync<BarcodeItemsGetRes>(functionUri, HttpMethod.Post, headers, req, token);
                return teamRes;
            }
            catch (ApiException ex)
            {
                return new BarcodeItemsGetRes
                {
                    Code = ex.StatusCode.ToString(),
                    Message = ex.Content
                };
            }
            catch (Exception ex)
            {
                return new BarcodeItemsGetRes
                {
                    Code = "99",
                    Message = ex.Message
                };
            }
        }

        /// <summary>바코드Items-저장</summary>
        public async Task<BarcodeItemsSetRes> SetBarcodeItems(BarcodeItemsSetReq req, CancellationToken token)
        {
            // Azure Fcuntion를 호출
            var functionUri = new Uri(_baseUri, "/api/BarcodeItemsSetFun?code=YOUR_FUNCTION_KEY");

            try
            {
                // Saving items follows the same path: stored credentials in the headers, the items
                // request as the body.
                var headers = new Dictionary<string, string> {
                    { "Team" , Settings.Team},
                    { "AccessKey" , Settings.AccessKey },
                };
                var teamRes = await SendRequestAsync<BarcodeItemsSetRes>(functionUri, HttpMethod.Post, headers, req, token);
                return teamRes;
            }
            catch (ApiException ex)
            {
                return new BarcodeItemsSetRes
                {
                    Code = ex.StatusCode.ToString(),
                    Message = ex.Content
                };
            }
            catch (Exception ex)
            {
                return new BarcodeItemsSetRes
                {
                    Code = "99",
                    Message = ex.Message
                };
            }
        }


        /// <summary>구독정보 확인</summary>
        public async Task<AppleReceiptGetRes> AppleGetSubscriptions(AppleReceiptGetReq req, CancellationToken token)
        {
            // Azure Fcuntion를 호출
            var functionUri = new Uri(_baseUri, "/api/AppleGetSubscriptionsFun?code=YOUR_FUNCTION_KEY");

            try
            {
                // No team headers are sent; an empty dictionary is passed instead of null, and the
                // request body is the only input.
                var headers = new Dictionary<string, string> {
                };
                var teamRes = await SendRequestAsync<AppleReceiptGetRes>(functionUri, HttpMethod.Post, headers, req, token);
                return teamRes;
            }
            catch (ApiException ex)
            {
                return new AppleReceiptGetRes
                {
                    Code = ex.StatusCode.ToString(),
                    Message = ex.Content
                };
            }
            catch (Exception ex)
            {
                return new AppleReceiptGetRes
                {
                    Code = "99",
                    Message = ex.Message
                };
            }
        }


        /// <summary>사용자인증-검증</summary>
        public async Task<HttpResult> UserValidate(UserAuth req, CancellationToken token)
        {
            // Azure Fcuntion를 호출
            var functionUri = new Uri(_baseUri, "/api/UserValidate?code=YOUR_FUNCTION_KEY");

            try
            {
                // This also sends no headers. Its result type is HttpResult, not the HttpResult2
                // used by ScannerDbCreate, though both are filled with Code and Message the same
                // way.
                var headers = new Dictionary<string, string> {
                };
                var result = await SendRequestAsync<HttpResult>(functionUri, HttpMethod.Post, headers, req, token);
                return result;
            }
            catch (ApiException ex)
            {
                return new HttpResult
                {
                    Code = ex.StatusCode.ToString(),
                    Message = ex.Content
                };
            }
            catch (Exception ex)
            {
                return new HttpResult
                {
                    Code = "99",
                    Message = ex.Message
                };
            }
        }

        /// <summary>사용자인증-조회</summary>
        public async Task<UserAuthGetRes> GetUserAuth(UserAuthGetReq req, CancellationToken token)
        {
            // Azure Fcuntion를 호출
            var functionUri = new Uri(_baseUri, "/api/UserAuthGetFun?code=YOUR_FUNCTION_KEY");

            try
            {
                // Like the validation call, the lookup sends an empty header set and relies on the
                // request body.
                var headers = new Dictionary<string, string> {
                };

                var teamRes = await SendRequestAsync<UserAuthGetRes>(functionUri, HttpMethod.Post, headers, req, token);
                return teamRes;
            }
            catch (ApiException ex)
            {
                return new UserAuthGetRes
                {
                    Code = ex.StatusCode.ToString(),
                    Message = ex.Content
                };
            }
            catch (Exception ex)
            {
                return new UserAuthGetRes
                {
                    Code = "99",
                    Message = ex.Message
                };
            }
        }

        /// <summary>사용자(기기) 생성</summary>
        public async Task<MemberSetRes> SetMember(TeamInfo reqTeam, MemberSetReq req, CancellationToken token)
        {
            // Azure Fcuntion를 호출
            var functionUri = new Uri(_baseUri, "/api/MemberSetFun?code=YOUR_FUNCTION_KEY");

            try
            {
                // Headers come from reqTeam while the body is req, so the team credentials and the
                // member data arrive as separate arguments. A null reqTeam throws here and ends as
                // Code "99".
                var headers = new Dictionary<string, string> {
                    { "Team" , reqTeam.Team },
                    { "AccessKey" , reqTeam.AccessKey },
                };
                var teamRes = await SendRequestAsync<MemberSetRes>(functionUri, HttpMethod.Post, headers, req, token);
                return teamRes;
            }
            catch (ApiException ex)
            {
                return new MemberSetRes
                {
                    Code = ex.StatusCode.ToString(),
                    Message = ex.Content
                };
            }
            catch (Exception ex)
            {
                return new MemberSetRes
                {
                    Code = "99",
                    Message = ex.Message
                };
            }
        }

        /// <summary>멤버- 조회</summary>
        public async Task<MemberGetRes> GetMember(MemberGetReq req, CancellationToken token)
        {
            // Azure Fcuntion를 호출
            var functionUri = new Uri(_baseUri, "/api/MemberGetFun?code=YOUR_FUNCTION_KEY");

            try
            {
                // A single member is queried with the stored team credentials.
                var headers = new Dictionary<string, string> {
                    { "Team" , Settings.Team},
                    { "AccessKey" , Settings.AccessKey },
                };
                var teamRes = await SendRequestAsync<MemberGetRes>(functionUri, HttpMethod.Post, headers, req, token);
                return teamRes;
            }
            catch (ApiException ex)
            {
                return new MemberGetRes
                {
                    Code = ex.StatusCode.ToString(),
                    Message = ex.Content
                };
            }
            catch (Exception ex)
            {
                return new MemberGetRes
                {
                    Code = "99",
                    Message = ex.Message
                };
            }
        }

        /// <summary>멤버 목록 조회</summary>
        public async Task<MembersGetRes> GetMembers(MembersGetReq req, CancellationToken token)
        {
            // Azure Fcuntion를 호출
            var functionUri = new Uri(_baseUri, "/api/MembersGetFun?code=YOUR_FUNCTION_KEY");

            try
            {
                // The member list uses the stored credentials.
                var headers = new Dictionary<string, string> {
                    { "Team" , Settings.Team},
                    { "AccessKey" , Settings.AccessKey },
                };
                var membersRes = await SendRequestAsync<MembersGetRes>(functionUri, HttpMethod.Post, headers, req, token);
                return membersRes;
            }
            catch (ApiException ex)
            {
                return new MembersGetRes
                {
                    Code = ex.StatusCode.ToString(),
                    Message = ex.Content
                };
            }
            catch (Exception ex)
            {
                return new MembersGetRes
                {
                    Code = "99",
                    Message = ex.Message
                };
            }
        }

        /// <summary>멤버_삭제</summary>
        public async Task<MembersDelRes> DelMembers(MembersDelReq req, CancellationToken token)
        {
            // Azure Fcuntion를 호출
            var functionUri = new Uri(_baseUri, "/api/MembersDelFun?code=YOUR_FUNCTION_KEY");

            try
            {
                // Deletion adds Settings.AdminPassword as a third header. Of all these methods,
                // only this one and PutMembers send it.
                var headers = new Dictionary<string, string> {
                    { "Team" , Settings.Team },
                    { "AccessKey" , Settings.AccessKey },
                    { "AdminPassword" , Settings.AdminPassword}
                };
                var membersRes = await SendRequestAsync<MembersDelRes>(functionUri, HttpMethod.Post, headers, req, token);
                return membersRes;
            }
            catch (ApiException ex)
            {
                return new MembersDelRes
                {
                    Code = ex.StatusCode.ToString(),
                    Message = ex.Content
                };
            }
            catch (Exception ex)
            {
                return new MembersDelRes
                {
                    Code = "99",
                    Message = ex.Message
                };
            }
        }

        /// <summary>멤버_저장</summary>
        public async Task<MembersPutRes> PutMembers(MembersPutReq req, CancellationToken token)
        {
            // Azure Fcuntion를 호출
            var functionUri = new Uri(_baseUri, "/api/MembersPutFun?code=YOUR_FUNCTION_KEY");

            try
            {
                // Saving members also sends the admin password from Settings, read when this
                // dictionary is built.
                var headers = new Dictionary<string, string> {
                    { "Team" , Settings.Team},
                    { "AccessKey" , Settings.AccessKey },
                    { "AdminPassword" , Settings.AdminPassword}
                };
                var membersRes = await SendRequestAsync<MembersPutRes>(functionUri, HttpMethod.Post, headers, req, token);
                return membersRes;
            }
            catch (ApiException ex)
            {
                return new MembersPutRes
                {
                    Code = ex.StatusCode.ToString(),
                    Message = ex.Content
                };
            }
            catch (Exception ex)
            {
                return new MembersPutRes
                {
                    Code = "99",
                    Message = ex.Message
                };
            }
        }
        
        /// <summary>팀 결제정보 저장</summary>
        public async Task<PayTeamRes> SetPayTeamInfo(PayTeamReq req, CancellationToken token)
        {
            // Azure Fcuntion를 호출
            var functionUri = new Uri(_baseUri, "/api/PayTeamSetFun?code=YOUR_FUNCTION_KEY");

            try
            {
                // The payment info is stored for the team held in Settings, with the PayTeamReq as
                // the body.
                var headers = new Dictionary<string, string> {
                    { "Team" , Settings.Team},
                    { "AccessKey" , Settings.AccessKey },
                };
                var teamRes = await SendRequestAsync<PayTeamRes>(functionUri, HttpMethod.Post, headers, req, token);
                return teamRes;
            }
            catch (ApiException ex)
            {
                return new PayTeamRes
                {
                    Code = ex.StatusCode.ToString(),
                    Message = ex.Content
                };
            }
            catch (Exception ex)
            {
                return new PayTeamRes
                {
                    Code = "99",
                    Message = ex.Message
                };
            }
        }

        /// <summary>바코드 마스터 조회-Merging</summary>
        public async Task<BarcodeMasterGetRes> GetBarcodeMaster(CancellationToken token)
        {
            // Azure Fcuntion를 호출
            var functionUri = new Uri(_baseUri, "/api/BarcodeMasterGetFun?code=YOUR_FUNCTION_KEY");

            try
            {
                // The master query takes no request object, so the stored credentials are its only
                // input.
                var headers = new Dictionary<string, string> {
                    { "Team" , Settings.Team},
                    { "AccessKey" , Settings.AccessKey },
                };
                // null is passed as the body because this method has no request argument.
                var teamRes = await SendRequestAsync<BarcodeMasterGetRes>(functionUri, HttpMethod.Post, headers, null, token);
                return teamRes;
            }
            catch (ApiException ex)
            {
                return new BarcodeMasterGetRes
                {
                    Code = ex.StatusCode.ToString(),
                    Message = ex.Content
                };
            }
            catch (Exception ex)
            {
                return new BarcodeMasterGetRes
                {
                    Code = "99",
                    Message = ex.Message
                };
            }
        }
    }

    /// <summary>
    /// The service methods read only StatusCode and Content: StatusCode becomes Code through
    /// ToString, and Content becomes Message unchanged. None of the catch blocks reads the base
    /// Message of an ApiException.
    /// </summary>
    public class ApiException : Exception
    {
        /// <summary>
        /// The int is turned into text, so 500 becomes Code "500".
        /// </summary>
        public int StatusCode { get; set; }
        /// <summary>
        /// This is copied into Message as is, null included.
        /// </summary>
        public string Content { get; set; }
    }
}
