/*
 * Holds one user's identification result: ID, full name, email, a forced-selection value kept as
 * text, an error message and a Counters snapshot. XMLParser.UserIdentificationResult fills it in
 * place through the setters on the LogonDetails held by a DeviceInformation.
 */
using System;using System.Collections.Generic;using System.Linq;using System.Web;

public class LogonDetails
{
    private string userID; //UserId
    private string fullName; //Name
    /// <summary>
    /// Stores the raw text of the forceccselection element; nothing here converts it to a bool.
    /// </summary>
    private string forceCCSelection; //ForceCCselection
    /// <summary>
    /// The constructor does not initialise this field, so getEmail returns null until setEmail is
    /// called, while the other strings start empty.
    /// </summary>
    private string email; //Email
    private string errorMsg; //Errors during processing
    private Counters firstReading; // first readings of meters information

    public LogonDetails()
    {
        userID = "";
        fullName = "";
        forceCCSelection = "";
        errorMsg = "";
        // Starts as a new Counters, so getFirstReading returns null only if setFirstReading is
        // given null.
        firstReading = new Counters();
    }

    public string getUserID()
    {
        return userID;
    }

    public void setUserID(string userID)
    {
        this.userID = userID;
    }

    public string getFullName()
    {
        return fullName;
    }

    public void setFullName(string fullName)
    {
        this.fullName = fullName;
    }

    public string getForceCCSelection()
    {
        return forceCCSelection;
    }
    
    public void setForceCCSelection(string forceCCSelection)
    {
        this.forceCCSelection = forceCCSelection;
     
    }

    public string getErrorMsg()
    {
        return errorMsg;
    }

    public void setErrorMsg(string errorMsg)
    {
        this.errorMsg = errorMsg;   
    }

    public string getEmail()
    {
        return email;
    }

    public void setEmail(string email)
    {
        this.email = email;   
    }

    public Counters getFirstReading()
    {
        return firstReading;
    }

    public void setFirstReading(Counters firstReading)
    {
        this.firstReading = firstReading;   
    }

}
