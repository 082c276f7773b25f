namespace com.selmelin.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Verbose")]
        public string LogLevel {
            get {
                return ((string)(this["LogLevel"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        public int PollIntervalSeconds {
            get {
                return ((int)(this["PollIntervalSeconds"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ORG01")]
        public string OrgID {
            get {
                return ((string)(this["OrgID"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("139")]
        public string ClinicID {
            get {
                return ((string)(this["ClinicID"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://dev.clinic-agent.example/api")]
        public string URL {
            get {
                return ((string)(this["URL"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("admin.<credentials>")]
        public string Credentials {
            get {
                return ((string)(this["Credentials"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Sql Native Client")]
        public string ConnectionType {
            get {
                return ((string)(this["ConnectionType"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Server=.\\BPSINSTANCE;Database=BPSPatients;UID=bpsrawdata;PWD=<password>")]
        public string ConnectionString {
            get {
                return ((string)(this["ConnectionString"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("select * from BPS_Sessions where Provider <> \'\'")]
        public string SelectSessions {
            get {
                return ((string)(this["SelectSessions"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"SELECT a1.Provider, a1.Patient,
a1.Status As ApptStatus, 
a1.AppointmentType As ApptType, 
a1.ArrivalTime, 
a1.AppointmentTime, 
a1.ConsultationTime, 
null As ConsultPredicted, 
a1.AppointmentLength As Duration, 
p.MOBILEPHONE As MobilePhone, 
p.CONSENTSMSREMINDER As ConsentSMS
FROM BPS_Appointments a1, PATIENTS p
WHERE a1.AppointmentDate = DATEADD(dd, 0, DATEDIFF(dd, 0, GETDATE()))
AND a1.InternalID = p.INTERNALID
AND a1.Provider IN @ProviderList
order by a1.Provider, a1.AppointmentTime





")]
        public string SelectAppointments {
            get {
                return ((string)(this["SelectAppointments"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SELECT (3600 * DATEPART(hour,GETDATE()) + 60 * DATEPART(minute,GETDATE()) + DATEPART(" +
            "second,GETDATE())) As TimeNow")]
        public string SelectTimeNow {
            get {
                return ((string)(this["SelectTimeNow"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("select Description As TypeCode, DESCRIPTION As TypeDescr \r\nfrom APPOINTMENTTYPES")]
        public string SelectApptTypes {
            get {
                return ((string)(this["SelectApptTypes"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("select APPOINTMENTCODE As StatusCode, DESCRIPTION As StatusDescr from APPOINTMENT" +
            "CODES")]
        public string SelectApptStatus {
            get {
                return ((string)(this["SelectApptStatus"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"select MAX(EndTime) As SessionEnd from BPS_Sessions
where Day = DATENAME(dw,GETDATE())
")]
        public string SelectSessionEnd {
            get {
                return ((string)(this["SelectSessionEnd"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(".\\BPSINSTANCE")]
        public string Instance {
            get {
                return ((string)(this["Instance"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("BPSPatients")]
        public string Database {
            get {
                return ((string)(this["Database"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("bpsrawdata")]
        public string UID {
            get {
                return ((string)(this["UID"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<password>")]
        public string PWD {
            get {
                return ((string)(this["PWD"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"SELECT a1.Provider, a1.AppointmentDate, MIN(a1.AppointmentTime) As AppointmentTime
FROM BPS_Appointments a1
WHERE a1.AppointmentDate = DATEADD(dd, 0, DATEDIFF(dd, 0, GETDATE()))
AND a1.ArrivalTime > 0
AND a1.ConsultationTime = 0
AND a1.AppointmentTime < (3600 * DATEPART(hour,GETDATE()) + 60 * DATEPART(minute,GETDATE()) + DATEPART(second,GETDATE()))
GROUP BY a1.Provider, a1.AppointmentDate
")]
        public string SelectLates {
            get {
                return ((string)(this["SelectLates"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"SELECT p.INTERNALID As InternalID, p.MOBILEPHONE As MobilePhone, r.REASON As Reason, r.DUEDATE As DueDate
FROM RECALLS r, PATIENTS p
WHERE r.INTERNALID = p.INTERNALID
AND r.DUEDATE <= GETDATE()
order by r.DUEDATE
")]
        public string SelectToRecall {
            get {
                return ((string)(this["SelectToRecall"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"SELECT a1.Provider, a1.Patient, a1.AppointmentTime, p.MOBILEPHONE As MobilePhone
FROM BPS_Appointments a1, PATIENTS p
WHERE a1.AppointmentDate = @AppointmentDate
AND a1.Provider = @Provider
AND a1.AppointmentTime > @AppointmentTime
AND a1.ArrivalTime = 0
AND a1.InternalID = p.INTERNALID
AND p.CONSENTSMSREMINDER = 1
order by a1.AppointmentTime
")]
        public string SelectToNotify {
            get {
                return ((string)(this["SelectToNotify"]));
            }
        }
    }
}
