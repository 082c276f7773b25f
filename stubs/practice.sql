-- The practice database for the SQL Server stand-in: the tables that the settings' queries read,
-- with rows dated today whenever it is loaded. Times of day are seconds since midnight.
CREATE TABLE PATIENTS (INTERNALID int, FIRSTNAME nvarchar(50), SURNAME nvarchar(50), MOBILEPHONE nvarchar(20), CONSENTSMSREMINDER int);
CREATE TABLE BPS_Appointments (InternalID int, Provider nvarchar(20), Patient nvarchar(100), AppointmentDate datetime,
    AppointmentTime int, AppointmentLength int, AppointmentType nvarchar(50), Status nvarchar(20), ArrivalTime int, ConsultationTime int);
CREATE TABLE BPS_Sessions (Provider nvarchar(20), Day nvarchar(10), StartTime int, EndTime int);
CREATE TABLE APPOINTMENTTYPES (DESCRIPTION nvarchar(50));
CREATE TABLE APPOINTMENTCODES (APPOINTMENTCODE int, DESCRIPTION nvarchar(50));
CREATE TABLE RECALLS (INTERNALID int, REASON nvarchar(100), DUEDATE datetime);

INSERT INTO PATIENTS VALUES (1, 'Ann', 'Lee', '0400000001', 1), (2, 'Bob', 'Ng', '0400000002', 1),
    (3, 'Cas', 'Roe', '0400000003', 0), (4, 'Dee', 'Fox', '0400000004', 1);

-- Each provider has a patient waiting past the appointment time, so both are running late.
INSERT INTO BPS_Appointments
SELECT a.id, a.provider, a.patient, datetime('now', 'localtime', 'start of day'),
    CAST(strftime('%s', 'now', 'localtime') AS int) % 86400 + a.offset, 900, 'Standard', a.status,
    CASE a.arrived WHEN 1 THEN CAST(strftime('%s', 'now', 'localtime') AS int) % 86400 + a.offset - 600 ELSE 0 END, 0
FROM (SELECT 1 id, 'DRA' provider, 'Ann Lee' patient, -1800 offset, 'Waiting' status, 1 arrived
    UNION ALL SELECT 2, 'DRA', 'Bob Ng', 1800, 'Booked', 0
    UNION ALL SELECT 3, 'DRB', 'Cas Roe', -900, 'Waiting', 1
    UNION ALL SELECT 4, 'DRB', 'Dee Fox', 2700, 'Booked', 0) a;

INSERT INTO BPS_Sessions
SELECT p.provider, d.day, 28800, 86399
FROM (SELECT 'DRA' provider UNION ALL SELECT 'DRB') p,
    (SELECT 'Sunday' day UNION ALL SELECT 'Monday' UNION ALL SELECT 'Tuesday' UNION ALL SELECT 'Wednesday'
     UNION ALL SELECT 'Thursday' UNION ALL SELECT 'Friday' UNION ALL SELECT 'Saturday') d;

INSERT INTO APPOINTMENTTYPES VALUES ('Standard'), ('Long');
INSERT INTO APPOINTMENTCODES VALUES (1, 'Booked'), (2, 'Waiting'), (3, 'With doctor');
INSERT INTO RECALLS VALUES (1, 'Annual check', datetime('now', 'localtime', 'start of day', '-1 day')),
    (2, 'Blood test', datetime('now', 'localtime', 'start of day', '+30 days'));
