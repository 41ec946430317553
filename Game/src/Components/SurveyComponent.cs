/*
 * Opens an external survey page with a query string built from an ordered list of configured
 * variables. OpenSurvey appends the result of GetUrlVariables to Url. In the editor it hands the
 * URL to the operating system; otherwise it hands it to the world's browser component. Each
 * variable takes either the authentication component's FedId or a custom value from the
 * overridable GetCustomVariableValue, which by default asks the CustomVariable delegate.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Web;

using Ixtarex.Engine;
using Ixtarex.Util.Extensions;

using Game.Player;

namespace Game.Components
{
    public class UrlVariable
    {
        public enum UrlVariableType
        {
            Custom,
            FedId
        }

        public string Name { get; set; }
        public UrlVariableType Type { get; set; }
    }

    [Component("Playtest/Survey", false)]
    public class SurveyComponent : Component
    {
        #region Properties

        private string url = "";
        public string Url { get { return url; } set { url = value; } }

        //Thank you to just work with this. Unfortunately can't use a dictionnary instead of a List of struct since it is not ordered. We want the same order for it to work with Surveymonkey
        private List<UrlVariable> urlVariables = new List<UrlVariable>();
        [System.ComponentModel.Description("Custom GET variables sent to the survey. See https://help.surveymonkey.com/articles/en_US/kb/What-are-custom-variables-and-how-do-I-use-them")]
        public List<UrlVariable> UrlVariables { get { return urlVariables; } set { urlVariables = value; } }

        /// <summary>
        /// These resolve through World on each access and are null when the component has no World.
        /// </summary>
        public BrowserComponent BrowserComponent => this.World?.GetBrowser();
        public AuthenticationComponent AuthenticationComponent => this.World?.GetAuthentication();
        public PlayerProfileComponent ProfileComponent => this.World?.GetProfileComponent();
        #endregion

        #region Methods

        public override void OnPostStart()
        {
            base.OnPostStart();
        }

        public void OpenSurvey()
        {
            // With an empty variable list the URL ends in a bare "?".
            string urlParameters = Url + "?" + GetUrlVariables();

            if (MainLoop.IsEditor)
            {
                // Process.Start lets the operating system open the URL in its default application.
                Process.Start(urlParameters);
            }
            else
            {
                BrowserComponent.OpenUrl(urlParameters);
            }
        }

        public System.Func<string, string> CustomVariable;

        #endregion

        #region Private Methods
        private string GetUrlVariables()
        {
            string variables = "";

            // Example: entries lang (Custom, the delegate returns "en us") then id (FedId) give
            // "lang=en+us&id=" followed by the encoded FedId. The "&" goes only between entries,
            // never after the last. Values are URL-encoded but names are inserted as given.
            for (int i = 0, endI = urlVariables.Count; i < endI; i++)
            {
                var urlVar = urlVariables[i];
                string value = "";

                switch (urlVar.Type)
                {
                    case UrlVariable.UrlVariableType.FedId:
                        value = (string)AuthenticationComponent.FedId;
                        break;
                    default:
                        value = GetCustomVariableValue(urlVar.Name);
                        break;
                }

                value = UrlEncode(value);
                variables += urlVar.Name + "=" + value;

                if (i < endI - 1)
                {
                    variables += "&";
                }
            }

            return variables;
        }

        private string UrlEncode(string value)
        {
            return HttpUtility.UrlEncode(value);
        }

        protected virtual string GetCustomVariableValue(string varName)
        {
            // A missing delegate and a null result both become an empty string, so the parameter
            // is still sent as "name=".
            return this.CustomVariable?.Invoke(varName) ?? "";
        }
        #endregion
    }
}
