/*
 * Shows a download screen with a localized message, nine heart images used as a progress bar, and
 * a count text. Start finds these once, and Update redraws them every frame. While StartController
 * is loading bundles, progress comes from DownloadManager; otherwise it comes from ZipDownloader.
 */
using UnityEngine;
using UnityEngine.UI;
using SylaRiaFramework;

public class LoadingView : MonoBehaviour
{

    Text Text_Mes;
    Text Text_Progress;
    Image[] Img_Heart;

    void Start()
    {
        Text_Mes = this.transform.FindDeep("Text_Mes").GetComponent<Text>();
        Text_Progress = this.transform.FindDeep("Text_Progress").GetComponent<Text>();
        Text_Progress.text = string.Empty;

        Img_Heart = new Image[9];
        for (int i = 0; i < Img_Heart.Length; i++) {
            Img_Heart[i] = this.transform.FindDeep("Img_Heart_" + (i+1)).GetComponent<Image>();
        }
    }

    void Update()
    {
        Text_Mes.text = App.GetLang("download_annotation");

        if (StartController.instance.isLoadingAssetBundle) {
            for (int i =0 ;i < Img_Heart.Length; i++) {
                // Heart i is lit while i is at most progress times nine, truncated, so progress
                // 0.5 lights hearts 0 to 4, and heart 0 is lit even at zero progress.
                if (i <= (int)(DownloadManager.instance.progressAB * Img_Heart.Length) ) {
                    Img_Heart[i].enabled = true;
                }
                else {
                    Img_Heart[i].enabled = false;
                }
            }

            // With no bundles counted the text falls back to 1/1. Otherwise it shows opened
            // bundles plus the zip count left, over ten plus the zip maximum.
            if (DownloadManager.instance.totalAB <= 0) {
                Text_Progress.text = "1/1";
            }
            else {
                Text_Progress.text = (StartController.instance.openAssetBundleCnt + ( ZipDownloader.instance.downloadProgressMax - ZipDownloader.instance.downloadProgress ) ).ToString() + "/" + (10 +  ZipDownloader.instance.downloadProgressMax );
            }
        }
        else {
            for (int i =0 ;i < Img_Heart.Length; i++) {
                if (i <= (int)(ZipDownloader.instance.progress * Img_Heart.Length) ) {
                    Img_Heart[i].enabled = true;
                }
                else {
                    Img_Heart[i].enabled = false;
                }
            }

            if (ZipDownloader.instance.downloadProgressMax - ZipDownloader.instance.downloadProgress <= 0 ) {
                Text_Progress.text = "1/1";
            }
            else {
                // Example: downloadProgressMax 5 and downloadProgress 2 show 3/15.
                Text_Progress.text = (ZipDownloader.instance.downloadProgressMax - ZipDownloader.instance.downloadProgress ).ToString() + "/" + (10 + ZipDownloader.instance.downloadProgressMax);
            }
        }
    }

}
