/*
 * Builds a fixed table of seven PromptType screens that an authentication exchange can send to a
 * device. Slots 0 to 2 ask for a PIN, a user name and a password. Slots 3 and 4 repeat the PIN and
 * user name fields with a failure message. Slot 5 asks for a TIC when a card is not recognised,
 * and slot 6 repeats it after a failure. Callers pick a prompt by its index in properPrompt, so
 * the order of the slots is part of the contract.
 */
using System;using System.Collections.Generic;using System.Linq;using System.Web;using xrxServer;

public class AuthenticationPrompts
{
    /// <summary>
    /// Indexed 0 to 6, and the constructor fills each slot. Any reader that picks a prompt by index
    /// depends on the order set below.
    /// </summary>
    public PromptType[] properPrompt;
    public AuthenticationPrompts()
    {
        // Sized to exactly seven. A new prompt needs both a larger array and a new slot. Otherwise
        // the assignment throws IndexOutOfRangeException, the empty catch swallows it, and every
        // later slot stays null.
        properPrompt = new PromptType[7];
        try
        {
            //one prompt 0
            PromptType authenticationPrompt = new PromptType();
            authenticationPrompt.WindowTitle = "PIN";
            authenticationPrompt.FieldName = "PIN";
            authenticationPrompt.ShortMessage = "Please Enter Your PIN";
            authenticationPrompt.FieldID = "PIN";
            authenticationPrompt.DefaultValue = "";
            authenticationPrompt.MaskInput = true;
            // XmlSerializer writes MaskInput only when MaskInputSpecified is true, so this flag is
            // what carries the masking to the serialized prompt.
            authenticationPrompt.MaskInputSpecified = true;
            properPrompt[0] = authenticationPrompt;

            //one prompt 1
            PromptType authenticationPrompt1 = new PromptType();
            authenticationPrompt1.WindowTitle = "User Name";
            authenticationPrompt1.FieldName = "USERNAME";
            authenticationPrompt1.ShortMessage = "Please Enter Your User Name";
            authenticationPrompt1.FieldID = "USERNAME";
            authenticationPrompt1.DefaultValue = "";
            // MaskInputSpecified is left false here, so XmlSerializer omits the MaskInput element
            // for this prompt rather than sending false.
            authenticationPrompt1.MaskInput = false;
            properPrompt[1] = authenticationPrompt1;

            //one prompt 2
            PromptType authenticationPrompt2 = new PromptType();
            authenticationPrompt2.WindowTitle = "Password";
            authenticationPrompt2.FieldName = "PASSWORD";
            authenticationPrompt2.ShortMessage = "Please Enter Your Password";
            authenticationPrompt2.FieldID = "PASSWORD";
            authenticationPrompt2.DefaultValue = "";
            authenticationPrompt2.MaskInput = true;
            authenticationPrompt2.MaskInputSpecified = true;
            properPrompt[2] = authenticationPrompt2;

            //one prompt 3 retry
            PromptType authenticationPrompt3 = new PromptType();
            authenticationPrompt3.WindowTitle = "PIN";
            authenticationPrompt3.FieldName = "PIN";
            // Has the same FieldName and FieldID as slot 0, so only ShortMessage tells the user
            // that the previous PIN was rejected.
            authenticationPrompt3.ShortMessage = "User authentication failed. Please try again.";
            authenticationPrompt3.FieldID = "PIN";
            authenticationPrompt3.DefaultValue = "";
            authenticationPrompt3.MaskInput = true;
            authenticationPrompt3.MaskInputSpecified = true;
            properPrompt[3] = authenticationPrompt3;

            //one prompt 4 retry
            PromptType authenticationPrompt4 = new PromptType();
            authenticationPrompt4.WindowTitle = "User Name";
            authenticationPrompt4.FieldName = "USERNAME";
            authenticationPrompt4.ShortMessage = "User authentication failed. Please try again.";
            authenticationPrompt4.FieldID = "USERNAME";
            authenticationPrompt4.DefaultValue = "";
            authenticationPrompt4.MaskInput = false;
            // Like slot 1, this prompt is unmasked and is serialized without a MaskInput element
            // because MaskInputSpecified stays false.
            properPrompt[4] = authenticationPrompt4;

            //one prompt 5
            PromptType authenticationPrompt5 = new PromptType();
            authenticationPrompt5.WindowTitle = "TIC";
            authenticationPrompt5.FieldName = "TIC";
            // The message ties this slot to an unrecognised card. Slot 6 is its retry counterpart,
            // with the same TIC field and a failure message.
            authenticationPrompt5.ShortMessage = "Your ID Card is unknown. Please identify yourself with your Temporary Identification Code (TIC)";
            authenticationPrompt5.FieldID = "TIC";
            authenticationPrompt5.DefaultValue = "";
            authenticationPrompt5.MaskInput = true;
            authenticationPrompt5.MaskInputSpecified = true;
            properPrompt[5] = authenticationPrompt5;

            //one prompt 6
            PromptType authenticationPrompt6 = new PromptType();
            authenticationPrompt6.WindowTitle = "TIC";
            authenticationPrompt6.FieldName = "TIC";
            authenticationPrompt6.ShortMessage = "User authentication failed. Please try again.";
            authenticationPrompt6.FieldID = "TIC";
            authenticationPrompt6.DefaultValue = "";
            authenticationPrompt6.MaskInput = true;
            authenticationPrompt6.MaskInputSpecified = true;
            properPrompt[6] = authenticationPrompt6;
        }
        catch
        {
        }
    }
}
