CREATE PROCEDURE dbo.GetOrder @id int
AS
	SELECT * FROM dbo.Orders WHERE OrderId = @id
