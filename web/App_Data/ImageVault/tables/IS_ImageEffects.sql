-- The image effects that conversion formats may apply (DataFactory.AllImageEffects, the effects dialog): Type is
-- "type, assembly" of an IImageEffect, Xml its serialized settings (NULL for none).
IF OBJECT_ID('IS_ImageEffects') IS NULL
CREATE TABLE IS_ImageEffects (
	EffectId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Name nvarchar(100) NOT NULL,
	Type nvarchar(255) NOT NULL,
	Xml nvarchar(max) NULL
)
GO
--BEGIN PostInstallation
-- The effect of 001 that needs no settings; the watermark and alpha mask effects need a mask image of their own.
IF NOT EXISTS (SELECT * FROM IS_ImageEffects)
	INSERT INTO IS_ImageEffects (Name, Type) VALUES ('Grayscale', 'QuasaRo.ImageEffects.GrayScale, QuasaRo.ImageEffects')
GO
--END PostInstallation
