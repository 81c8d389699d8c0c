using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;

namespace Velsalio.Services
{
    public class VersionChecker : MonoBehaviour
    {
        [SerializeField] private TMP_Text _versionText = null;
        [SerializeField] private Button _versionButton = null;
        [SerializeField] private string _configURL = "https://cdn.example/GSPro/connector-config.json";

        private string _storeURL = "https://www.store.example";
        private string _installerURL = string.Empty;

        private void Awake()
        {
            _versionButton.onClick.AddListener(OnVersionButtonClick);
            _versionButton.interactable = false;
        }

        private IEnumerator Start()
        {
            string clientVersion = GetClientVersion();
            string serverVersion = string.Empty;

            using (UnityWebRequest webRequest = UnityWebRequest.Get(_configURL))
            {
                yield return webRequest.SendWebRequest();

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            JObject json = JObject.Parse(webRequest.downloadHandler.text);

                            if (json["CGConnectorVersion"] != null)
                                serverVersion = json["CGConnectorVersion"].ToString();
                            if (json["CGConnectorInstallerURL"] != null)
                                _installerURL = json["CGConnectorInstallerURL"].ToString();
                        }
                        catch (Exception e)
                        {
                            Debug.LogError($"Get server version error: {e.Message}");
                        }
                        break;

                    case UnityWebRequest.Result.ConnectionError:
                    case UnityWebRequest.Result.DataProcessingError:
                        Debug.LogError($"Get server version error: {webRequest.error}");
                        break;

                    case UnityWebRequest.Result.ProtocolError:
                        Debug.LogError($"Get server version error: {webRequest.error}");
                        break;
                }
            }
            Debug.Log($"Client : {clientVersion}, Server : {serverVersion}");

            if (NeedUpdate(clientVersion, serverVersion))
                UpdateVersionText($"The new version available!!   v{clientVersion}", true);
            else
                UpdateVersionText($"v{clientVersion}", false);
        }

        private void UpdateVersionText(string version, bool enable)
        {
            _versionText.text = version ?? "";
            _versionText.color = enable ? Color.blue : Color.black;
            _versionButton.interactable = enable;
        }

        public string GetClientVersion()
        {
            return Application.version;
        }

        public bool NeedUpdate(string clientVersion, string serverVersion)
        {
            if (string.IsNullOrEmpty(clientVersion) || string.IsNullOrEmpty(serverVersion)) return false;

            string[] clientParts = clientVersion.Split('.');
            string[] serverParts = serverVersion.Split('.');

            for (int i = 0; i < Math.Max(clientParts.Length, serverParts.Length); i++)
            {
                int clientPart = i < clientParts.Length ? int.Parse(clientParts[i]) : 0;
                int serverPart = i < serverParts.Length ? int.Parse(serverParts[i]) : 0;

                if (clientPart < serverPart)
                    return true;
                if (clientPart > serverPart)
                    return false;
            }

            return false;
        }

        private void OnVersionButtonClick()
        {
            if (string.IsNullOrEmpty(_installerURL))
            {
                Application.OpenURL(_storeURL);
                return;
            }
            _versionButton.interactable = false;
            StartCoroutine(AppUpdateCoroutine());
        }

        private IEnumerator AppUpdateCoroutine()
        {
            string setupFileName = "setup.exe";
            string savePath = Path.Combine(Application.persistentDataPath, setupFileName);
#if UNITY_EDITOR
            savePath = Path.Combine(Directory.GetCurrentDirectory(), setupFileName);
#endif
            using (UnityWebRequest webRequest = UnityWebRequest.Get(_installerURL))
            {
                webRequest.downloadHandler = new DownloadHandlerFile(savePath);

                UnityWebRequestAsyncOperation operation = webRequest.SendWebRequest();

                while (!operation.isDone)
                {
                    _versionText.SetText($"Downloading: {(webRequest.downloadProgress * 100):F1}%");
                    yield return null;
                }
                if (webRequest.result != UnityWebRequest.Result.Success)
                {
                    _versionText.SetText("Download failed. Please download it from the homepage.");
                    Application.OpenURL(_storeURL);
                    yield break;
                }
            }

            try
            {
                ProcessStartInfo info = new ProcessStartInfo();
#if UNITY_EDITOR
                info.FileName = setupFileName;
#else
                info.FileName = savePath;
#endif
                info.UseShellExecute = true;
                info.Verb = "runas"; // 관리자 권한 요청
                Process.Start(info);
                Application.Quit();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("인스톨러 실행 중 오류 발생: " + e.Message);
            }
        }
    }
}
