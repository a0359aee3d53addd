/*
 * Collects the paths of the .eml files in the TEMP folder under Globale.PercorsoVELMERIX in a
 * private method; the constructor sets nothing.
 */
using System.IO;
using System.Net.Mail;
using System.Net.Mime;
using Rebex;
using Rebex.Mail;
using Rebex.Net;

namespace PelvaVia.Classi.Oggetti
{
	public class Cls_MailTemp
	{
		private void GetAllMailsTemp()
		{
			
			string[] files = Directory.GetFiles( Globale.PercorsoVELMERIX + "\\TEMP\\" , "*.eml");
			if (files.GetUpperBound(0)>= 0)
			{
				foreach(string s in files)
				{

				}
			}
		}

		public Cls_MailTemp()
		{
			
		}
	}
}
