namespace RenreRia
{
    using System;
    using System.IO;
    using System.Web.UI;

    /// <summary>
    /// Sends a file Install wrote to the application root (GetFile.aspx?fname=HPConfig(Class1).xml)
    /// as a download; an unknown name gets 404.
    /// </summary>
    public class GetFile : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string fname = Path.GetFileName(Request.QueryString["fname"] ?? "");
            FileInfo finfo = new FileInfo(Request.PhysicalApplicationPath + fname);
            if (fname.Length == 0 || !finfo.Exists)
            {
                Response.StatusCode = 404;
                return;
            }
            Response.Clear();
            Response.AddHeader("Content-Disposition", "attachment; filename=" + finfo.Name);
            Response.ContentType = "application/octet-stream";
            Response.WriteFile(finfo.FullName);
        }
    }
}
