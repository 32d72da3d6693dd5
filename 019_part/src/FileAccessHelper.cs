using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

public static class FileAccessHelper
{
   ///////////////////////////////////////////////////////////////////////
   /// <summary>
   /// Adds an ACL entry on the specified file for the specified account.
   /// </summary>
   /// <param name="FileName">Full path of the file to add the ACL entry to.</param>
   /// <param name="identity">Account to add the ACL entry for.</param>
   /// <param name="Rights">Rights to add the ACL entry for. This parameter uses the bitwise OR operator to "concatenate" multiple rights in a single parameter.</param>
   /// <param name="ReplaceAllReadRights">If true, the entry is added to the existing ones; otherwise it replaces the entries of the account.</param>
   public static void GrantFileAccess( string FileName, SecurityIdentifier identity, FileSystemRights Rights, bool ReplaceAllReadRights )
   {
      // Breadcrumb log built step by step so the warning shows how far the method got before
      // failing.
      string ds = "";
      
      try
      {
         AccessControlType ControlType = AccessControlType.Allow;
         ds += Environment.NewLine + " - " + "AccessControlType" +" = done";
          
         // Get a FileSecurity object that represents the 
         // current security settings. 
         FileInfo fInfo = new FileInfo( FileName );
         ds += Environment.NewLine + " - fInfo";


         FileSecurity fSecurity = fInfo.GetAccessControl();
         ds += Environment.NewLine + " - fSecurity " ;

         // Early exit skips all changes when it returns true; as written it always returns false,
         // so the ACL is always rewritten.
         if( CheckExistingFileReadPermissions( FileName, identity, Rights, ReplaceAllReadRights ) )
            return;

         // Turns off inheritance and drops inherited entries (second argument false), so after
         // saving only the explicit rules already on the file plus the one added here apply.
         fSecurity.SetAccessRuleProtection( true, false );

         ds += Environment.NewLine + " - AddAccessRule OR SetAccessRule";
         // AddAccessRule merges with the account's existing allow rules; SetAccessRule replaces
         // all allow rules for that account. This is the reverse of what the parameter name
         // suggests.
         if( ReplaceAllReadRights == true )
            fSecurity.AddAccessRule(
               new FileSystemAccessRule( identity, Rights, ControlType ) );
         else
            fSecurity.SetAccessRule( 
               new FileSystemAccessRule( identity, Rights, ControlType ) );
      
         ds += Environment.NewLine + " - SetAccessControl";
         // Set the new access settings.
         fInfo.SetAccessControl( fSecurity );
         ds += Environment.NewLine + " - fInfo.SetAccessControl( fSecurity )";
      }
      catch( Exception e )
      {
         ds += Environment.NewLine + " - real  Exception :( ";
         Trace.TraceWarning( EmbeddedStrings.GetString( -1869976648 ) + ds + e.ToString() );
         // Every failure, including a missing file or denied access, surfaces to callers as
         // AccessException with the original as inner exception.
         throw new AccessException( e.Message, e );
      }
   }
   ////////////////////////////////////////////////////////////////////////////
   private static bool CheckExistingFileReadPermissions( string FileName, SecurityIdentifier identity, FileSystemRights Rights, bool ReplaceAllReadRights )
   {
      bool b = false;

      return b;
   }
}
