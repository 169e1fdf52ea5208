/*
 * Holds an authentication display setting made of a title string and an optional CustomSetting
 * object. Clone builds a new instance that shares the title and copies CustomSetting through that
 * type's own Clone. Equals compares the two fields one by one, and a null field matches only
 * another null field.
 */
using System;

namespace DRADEVIO.OpenAPISDK.MessageSetup3_7Library.IF.AppReqExtSetLanguageDataNS
{
    /// <summary>
    /// {Setup:ExtendedFunctions/AuthenticationDisplaySetting/Authentication}---ClassDefine_Start
    /// Authentication information setup information
    /// </summary>
    public class Authentication
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Authentication()
        {
            // CustomSetting starts as null, so Clone and Equals take their null branches until a
            // value is set.
            m_CustomSetting = null;
        }

        /// <summary>
        /// オブジェクトをコピー
        /// </summary>
        /// <returns>オブジェクトをコピーしたインスタンス</returns>
        public Authentication Clone()
        {
            Authentication tmpAuthentication = new Authentication();
            // Strings are immutable in .NET, so sharing the title reference is enough for an
            // independent copy.
            tmpAuthentication.Title = this.m_Title;
            // Without this guard, cloning an instance that has no CustomSetting would throw; the
            // copy keeps the null set by its constructor.
            if(m_CustomSetting != null)
            {
                tmpAuthentication.CustomSetting = this.m_CustomSetting.Clone();
            }


            return tmpAuthentication;
        }

        /// <summary>
        /// オブジェクトの内容を比較 
        /// </summary>
        /// <param name="obj">比較するオブジェクト</param>
        /// <returns>比較結果 true: 等価、false: 非等価</returns>
        public bool Equals(Authentication obj)
        {
            // A null argument never counts as equal and falls through to return false.
            if(obj != null)
            {
                // A null title matches only a null title: null against "A" returns false, while
                // null against null moves on to the next field.
                if((this.m_Title == null && obj.Title != null) ||
                   (this.m_Title != null && obj.Title == null))
                {
                    return false;
                }
                else if(this.m_Title != null && obj.Title != null && !obj.Title.Equals(this.m_Title))
                {
                    return false;
                }

                if((this.m_CustomSetting == null && obj.CustomSetting != null) ||
                   (this.m_CustomSetting != null && obj.CustomSetting == null))
                {
                    return false;
                }
                else if(this.m_CustomSetting != null && obj.CustomSetting != null && !obj.CustomSetting.Equals(this.m_CustomSetting))
                {
                    return false;
                }

                return true;
            }
            return false;
        }

        //
        // プロパティ等
        //
        private string m_Title;
        /// <summary>
        /// Prefix{Setup:ExtendedFunctions/AuthenticationDisplaySetting/}
        /// 
        /// Title
        /// <para>基本アプリでコーディングを自由に決める欄タイトル名</para>
        /// </summary>
        public string Title
        {
            get { return m_Title; }
            set { m_Title = value; }
        }
        private CustomSetting m_CustomSetting;
        /// <summary>
        /// Prefix{Setup:ExtendedFunctions/AuthenticationDisplaySetting/}
        /// 
        /// CustomSetting
        /// <para>基本アプリオリジナルのSettingデータを格納</para>
        /// </summary>
        public CustomSetting CustomSetting
        {
            get { return m_CustomSetting; }
            set { m_CustomSetting = value; }
        }
    //{Setup:ExtendedFunctions/AuthenticationDisplaySetting/Authentication}---ClassDefine_End
    }
}
