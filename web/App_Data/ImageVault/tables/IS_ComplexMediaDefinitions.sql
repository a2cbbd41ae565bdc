-- How files of a type that is no image are shown on a page (DataFactory.ComplexMediaDefinitions): Name is the file
-- extension, MediaDefinition the markup, in which $URL$, $WIDTH$, $HEIGHT$ and $LOOP$ are replaced.
IF OBJECT_ID('IS_ComplexMediaDefinitions') IS NULL
CREATE TABLE IS_ComplexMediaDefinitions (
	ComplexMediaDefinition_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Name varchar(50) NOT NULL,
	MediaDefinition nvarchar(max) NULL
)
GO
--BEGIN PostInstallation
IF NOT EXISTS (SELECT * FROM IS_ComplexMediaDefinitions WHERE Name = 'swf')
	INSERT INTO IS_ComplexMediaDefinitions (Name, MediaDefinition)
	VALUES ('swf', '<object type="application/x-shockwave-flash" data="$URL$" width="$WIDTH$" height="$HEIGHT$"><param name="movie" value="$URL$" /><param name="loop" value="$LOOP$" /></object>')
GO
--END PostInstallation
