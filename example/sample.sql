-- Sample data for the example: a user with a token, an employee with an org assignment, and a cost
-- type posted to a wage type with that wage type's definition (MEAL is posted to none).
INSERT INTO PCMUSER (Token, UserName, LangId) VALUES ('tok-example', 'hr.admin', 'EN');
INSERT INTO PHRPA0003 (EmployeeID, StartDate, EndDate, OrgUnit) VALUES ('E1001', '20260101', '20261231', 'FIN');
INSERT INTO PHRTVCOSTYP (CostType, Description, Wagetype) VALUES ('HOTEL', 'Hotel', 'TRV1'), ('MEAL', 'Meal', '');
INSERT INTO PHRPYCU0300 (WageTypeDefinition, Valuation, Overwrite) VALUES ('TRV1', 'A', 'X');
