CREATE TABLE dbo.Customers (Id int NOT NULL PRIMARY KEY, Name nvarchar(100) NOT NULL)
GO
CREATE TRIGGER dbo.Customers_Audit ON dbo.Customers AFTER INSERT AS SET NOCOUNT ON
GO
CREATE VIEW dbo.CustomerNames AS SELECT Name FROM dbo.Customers
GO
CREATE PROCEDURE dbo.GetCustomer @Id int AS SELECT Id, Name FROM dbo.Customers WHERE Id = @Id
GO
CREATE FUNCTION dbo.CustomerCount() RETURNS int AS BEGIN RETURN (SELECT COUNT(*) FROM dbo.Customers) END
GO
