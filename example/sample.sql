-- A handful of sample rows for the example.
INSERT INTO PCMEPCOMPID (CompanyID, CompanyDescription) VALUES ('C01', 'Head office');
INSERT INTO PCMEPMOVR (MovementReason, StartDate, EndDate, MovementReasonDesc, MovementType) VALUES
  ('0101', '20000101', '99991231', 'New hire', '01'),
  ('0201', '20000101', '99991231', 'Promotion', '02'),
  ('0301', '20000101', '99991231', 'Resignation', '03');
INSERT INTO PCMEPEMPAREA (EmployeeArea, StartDate, EndDate, EmployeeAreaDescription, CompanyID) VALUES
  ('JKT', '20000101', '99991231', 'Jakarta', 'C01'),
  ('BDG', '20000101', '99991231', 'Bandung', 'C01');
INSERT INTO PCMEPEMPOFF (EmployeeOffice, StartDate, EndDate, EmployeeOfficeDesc, EmployeeArea) VALUES
  ('JKT1', '20000101', '99991231', 'Jakarta tower', 'JKT');
INSERT INTO PHRPA0001 (EmployeeID, StartDate, EndDate, FullName, Gender, BirthDate) VALUES
  ('00000001', '20000101', '99991231', 'Ana Putri', 'F', '19900315'),
  ('00000002', '20000101', '99991231', 'Budi Santoso', 'M', '19851201');
INSERT INTO PHRPA0002 (EmployeeID, StartDate, EndDate, CompanyID, EmployeeStatus, EmployeeArea, EmployeeOffice, Position) VALUES
  ('00000001', '20000101', '99991231', 'C01', '01', 'JKT', 'JKT1', 'P0001'),
  ('00000002', '20000101', '99991231', 'C01', '01', 'BDG', 'JKT1', 'P0002');
INSERT INTO PHRTMABSTYP (AbsenceType, StartDate, EndDate, AbsenceTypeDesc, AbsenceQuotaType, LeaveQuota, QuotaDeduction, PaidType) VALUES
  ('0100', '20000101', '99991231', 'Annual leave', 'AL', 12, 'Y', 'P'),
  ('0200', '20000101', '99991231', 'Sick leave', '', 0, 'N', 'P');
INSERT INTO PHRPA0017 (EmployeeID, StartDate, EndDate, AbsenceQuotaType, StartDeduction, EndDeduction) VALUES
  ('00000001', '20000101', '99991231', 'AL', '20000101', '99991231');
