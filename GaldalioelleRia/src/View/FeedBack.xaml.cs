/*
 * A feedback form that sends the content, QQ number and phone/email fields to a web endpoint as a
 * URL-encoded POST. Send_Click checks that a network is available and that content is non-empty.
 * It builds the body into parametersString and starts an asynchronous request.
 * GetRequestStreamCallback writes that body and starts the response. GetResponseCallback reads the
 * reply and picks a toast by matching known phrases. Callbacks run off the UI thread, so every
 * toast they show goes through Dispatcher.BeginInvoke. The QQ and Tel boxes use their own text as
 * a grey hint that focus clears and an empty box restores.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Galdalio.elleRia.BookView;

namespace Galdalio.elleRia.View
{
    public partial class FeedBack : PhoneApplicationPage
    {
        /// <summary>
        /// Set on the UI thread just before the request starts and read later by
        /// GetRequestStreamCallback; this field is the only way the body reaches that callback.
        /// </summary>
        private string parametersString;

        public FeedBack()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 焦点改变事件，为空时字符为“请输入您的QQ号”
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QQ_GotFocus(object sender, RoutedEventArgs e)
        {
            // The hint is recognised only by exact text, so if the user types that same phrase it
            // is cleared like the hint.
            if (QQ.Text == "请输入您的QQ号")
            {
                QQ.Text = "";
                QQ.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            }
            QQ.BorderBrush = null;
            ImageBrush brush = new ImageBrush();
            brush.ImageSource = new BitmapImage(new Uri("/Images/450-80.png", UriKind.RelativeOrAbsolute));
            QQ.Background = brush;
        }

        /// <summary>
        /// Restores the grey hint only when the box is left completely empty; spaces are kept as
        /// real input.
        /// </summary>
        private void QQ_LostFocus(object sender, RoutedEventArgs e)
        {
            if (QQ.Text == "")
            {
                QQ.Text = "请输入您的QQ号";
                QQ.Foreground = new SolidColorBrush(Color.FromArgb(255, 88, 88, 88));
            }
        }

        private void Tel_GotFocus(object sender, RoutedEventArgs e)
        {
            if (Tel.Text == "建议输入您的手机号或Email")
            {
                Tel.Text = "";
                Tel.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            }
            Tel.BorderBrush = null;
            ImageBrush brush = new ImageBrush();
            brush.ImageSource = new BitmapImage(new Uri("/Images/450-80.png", UriKind.RelativeOrAbsolute));
            Tel.Background = brush;
        }

        private void Tel_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Tel.Text == "")
            {
                Tel.Text = "建议输入您的手机号或Email";
                Tel.Foreground = new SolidColorBrush(Color.FromArgb(255, 88, 88, 88));
            }
        }

        /// <summary>
        /// 发送反馈
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Send_Click(object sender, EventArgs e)
        {
            // Stops before any request is built when no network interface is available.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                CommonHelper.Toast(CommonHelper.ToastTitle, "您的手机暂时无网络。");
            }
            else
            {
                string uriString = CommonHelper.galdaLioUrl + "/zybook/u/p/friend.php?key=10B01&action=do" + CommonHelper.AddParameters;
                // Only an empty string is rejected; whitespace-only content is still sent.
                if (String.IsNullOrEmpty(txtContent.Text))
                {
                    CommonHelper.Toast(CommonHelper.ToastTitle, "请输入反馈内容。");
                }
                else
                {
                    string content = txtContent.Text;
                    // If the user never edited QQ or Tel, the hint text itself is read here and
                    // sent as the value.
                    string qqstr = QQ.Text;
                    string tel = Tel.Text;
                    // Each value is URL-encoded separately, so characters such as '&' or '=' in
                    // the content cannot break the form fields.
                    parametersString = "p=" + HttpUtility.UrlEncode(content) + "&m=" + HttpUtility.UrlEncode(tel) + "&q=" + HttpUtility.UrlEncode(qqstr);
                    try
                    {
                        HttpWebRequest request = WebRequest.Create(uriString) as HttpWebRequest;
                        request.Method = "POST";
                        request.ContentType = "application/x-www-form-urlencoded";
                        request.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), request);
                        // Shown as soon as the request starts, before any reply. Its handler
                        // navigates back, so the page may already be gone when the response
                        // callbacks later show their own toasts.
                        CommonHelper.Toast(CommonHelper.ToastTitle, "反馈内容正在发送中。", (e1,e2)=>{
                            NavigationService.GoBack();
                        });
                    }
                    catch (Exception)
                    {
                        // Catches only exceptions thrown while creating or starting the request;
                        // failures inside the async callbacks are handled there.
                        CommonHelper.Toast(CommonHelper.ToastTitle, "反馈失败。", (e1, e2) =>
                        {
                            NavigationService.GoBack();
                        });
                    }
                }
            }
        }

        private void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
                Stream postStream = request.EndGetRequestStream(asynchronousResult);
                // The body is sent as UTF-8, matching the form content type set before the stream
                // was requested.
                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(parametersString);
                postStream.Write(byteArray, 0, byteArray.Length);
                postStream.Dispose();
                // The response is requested only after the body stream is written and disposed, so
                // the request is complete before the reply is awaited.
                request.BeginGetResponse(new AsyncCallback(GetResponseCallback), request);
            }
            catch (Exception)
            {
                Dispatcher.BeginInvoke(() => { CommonHelper.Toast(CommonHelper.ToastTitle, "反馈失败!"); });
            }
        }

        private void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
                string responseString;
                using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asynchronousResult))
                using (Stream streamResponse = response.GetResponseStream())
                using (StreamReader streamRead = new StreamReader(streamResponse))
                {
                    responseString = streamRead.ReadToEnd();
                }
                // The outcome is judged only by substrings in the reply. A reply containing
                // neither phrase, for example an error page, falls to the maintenance message.
                if (responseString.Contains("您的反馈发送成功"))
                {
                    Dispatcher.BeginInvoke(() => { CommonHelper.Toast(CommonHelper.ToastTitle, "您的反馈发送成功。"); });
                }
                else if (responseString.Contains("反馈失败，请重新输入您的意见"))
                {
                    Dispatcher.BeginInvoke(() => { CommonHelper.Toast(CommonHelper.ToastTitle, "反馈失败，请重新输入您的意见。"); });
                }
                else
                {
                    Dispatcher.BeginInvoke(() => { CommonHelper.Toast(CommonHelper.ToastTitle, "系统正在维护，对您造成的不便敬请谅解。"); });
                }
            }
            catch (Exception)
            {
                Dispatcher.BeginInvoke(() => { CommonHelper.Toast(CommonHelper.ToastTitle, "反馈失败!"); });
            }
        }
        private void Cancel_Click(object sender, EventArgs e)
        {
            NavigationService.GoBack();
        }

        private void txtContent_GotFocus(object sender, RoutedEventArgs e)
        {
            txtContent.BorderBrush = null;
            ImageBrush brush = new ImageBrush();
            brush.ImageSource = new BitmapImage(new Uri("/Images/450-200.png", UriKind.RelativeOrAbsolute));
            txtContent.Background = brush;
        }
    }
}
