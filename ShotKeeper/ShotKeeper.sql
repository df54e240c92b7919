-- The catalogue template: the build makes ShotKeeper.dat from it (sqlite3), and a new catalogue
-- is a copy of that file. The views are the saved queries the program reads and writes through.

CREATE TABLE Photos (
	ID INTEGER PRIMARY KEY AUTOINCREMENT,
	PhotoFilename TEXT,
	PhotoPath TEXT,
	ExifDateTime TEXT,
	Rating INTEGER NOT NULL DEFAULT 0
);
CREATE INDEX PhotosPath ON Photos (PhotoPath);

CREATE TABLE Categories (
	ID INTEGER PRIMARY KEY AUTOINCREMENT,
	CategoryName TEXT,
	CategoryParent INTEGER NOT NULL DEFAULT 0,
	Expanded INTEGER NOT NULL DEFAULT 0,
	SortOrder INTEGER
);
-- ID 1 stands for the photos in no category.
INSERT INTO Categories (ID, CategoryName) VALUES (1, 'Not categorized');

-- One row per photo and category; assigning a photo twice keeps the one row.
CREATE TABLE CategoryBindings (
	CategoryID INTEGER,
	PhotoID INTEGER,
	UNIQUE (CategoryID, PhotoID) ON CONFLICT IGNORE
);
CREATE INDEX CategoryBindingsPhoto ON CategoryBindings (PhotoID);

CREATE TABLE PhotoComments (
	PhotoID INTEGER PRIMARY KEY,
	PhotoCaption TEXT,
	PhotoComments TEXT
);

CREATE TABLE Thumbnails (
	PhotoID INTEGER PRIMARY KEY,
	ThumbnailData BLOB,
	ThumbnailSize INTEGER
);

CREATE TABLE PhotoLinks (
	Photo1ID INTEGER,
	Photo2ID INTEGER
);

-- One row per group and photo; connecting a photo to its group again keeps the one row.
CREATE TABLE PhotoLinkGroups (
	GroupID INTEGER,
	PhotoID INTEGER,
	UNIQUE (GroupID, PhotoID) ON CONFLICT IGNORE
);
CREATE INDEX PhotoLinksii ON PhotoLinkGroups (GroupID, PhotoID);

CREATE VIEW GetPhotos AS SELECT ID, PhotoFilename, PhotoPath, ExifDateTime, Rating FROM Photos;
CREATE TRIGGER GetPhotosUpdate INSTEAD OF UPDATE ON GetPhotos BEGIN
	UPDATE Photos SET PhotoFilename = NEW.PhotoFilename, PhotoPath = NEW.PhotoPath,
		ExifDateTime = NEW.ExifDateTime, Rating = NEW.Rating WHERE ID = OLD.ID;
END;
CREATE TRIGGER GetPhotosDelete INSTEAD OF DELETE ON GetPhotos BEGIN
	DELETE FROM Photos WHERE ID = OLD.ID;
END;

CREATE VIEW PhotoRating AS SELECT ID, Rating FROM Photos;
CREATE TRIGGER PhotoRatingUpdate INSTEAD OF UPDATE ON PhotoRating BEGIN
	UPDATE Photos SET Rating = NEW.Rating WHERE ID = OLD.ID;
END;

CREATE VIEW GetThumbnailData AS SELECT PhotoID, ThumbnailData, ThumbnailSize FROM Thumbnails;
CREATE TRIGGER GetThumbnailDataInsert INSTEAD OF INSERT ON GetThumbnailData BEGIN
	INSERT INTO Thumbnails (PhotoID, ThumbnailData, ThumbnailSize) VALUES (NEW.PhotoID, NEW.ThumbnailData, NEW.ThumbnailSize);
END;
CREATE TRIGGER GetThumbnailDataUpdate INSTEAD OF UPDATE ON GetThumbnailData BEGIN
	UPDATE Thumbnails SET ThumbnailData = NEW.ThumbnailData, ThumbnailSize = NEW.ThumbnailSize WHERE PhotoID = OLD.PhotoID;
END;
CREATE TRIGGER GetThumbnailDataDelete INSTEAD OF DELETE ON GetThumbnailData BEGIN
	DELETE FROM Thumbnails WHERE PhotoID = OLD.PhotoID;
END;

-- Saved order first, then the categories not yet saved in the order they were made, so a
-- parent always comes before its children.
CREATE VIEW GetCategories AS SELECT ID, CategoryName, CategoryParent, Expanded, SortOrder FROM Categories
	ORDER BY SortOrder IS NULL, SortOrder, ID;
CREATE TRIGGER GetCategoriesInsert INSTEAD OF INSERT ON GetCategories BEGIN
	INSERT INTO Categories (CategoryName, CategoryParent, Expanded, SortOrder)
		VALUES (NEW.CategoryName, NEW.CategoryParent, NEW.Expanded, NEW.SortOrder);
END;
CREATE TRIGGER GetCategoriesUpdate INSTEAD OF UPDATE ON GetCategories BEGIN
	UPDATE Categories SET CategoryName = NEW.CategoryName, CategoryParent = NEW.CategoryParent,
		Expanded = NEW.Expanded, SortOrder = NEW.SortOrder WHERE ID = OLD.ID;
END;
CREATE TRIGGER GetCategoriesDelete INSTEAD OF DELETE ON GetCategories BEGIN
	DELETE FROM Categories WHERE ID = OLD.ID;
END;

CREATE VIEW GetCategoryBindings AS SELECT CategoryID, PhotoID FROM CategoryBindings;
CREATE TRIGGER GetCategoryBindingsInsert INSTEAD OF INSERT ON GetCategoryBindings BEGIN
	INSERT INTO CategoryBindings (CategoryID, PhotoID) VALUES (NEW.CategoryID, NEW.PhotoID);
END;
CREATE TRIGGER GetCategoryBindingsDelete INSTEAD OF DELETE ON GetCategoryBindings BEGIN
	DELETE FROM CategoryBindings WHERE CategoryID = OLD.CategoryID AND PhotoID = OLD.PhotoID;
END;

CREATE VIEW GetCategoriesFromPhoto AS SELECT CategoryID, PhotoID FROM CategoryBindings;

CREATE VIEW GetPhotoComments AS SELECT PhotoID, PhotoCaption, PhotoComments FROM PhotoComments;
CREATE TRIGGER GetPhotoCommentsInsert INSTEAD OF INSERT ON GetPhotoComments BEGIN
	INSERT INTO PhotoComments (PhotoID, PhotoCaption, PhotoComments) VALUES (NEW.PhotoID, NEW.PhotoCaption, NEW.PhotoComments);
END;
CREATE TRIGGER GetPhotoCommentsUpdate INSTEAD OF UPDATE ON GetPhotoComments BEGIN
	UPDATE PhotoComments SET PhotoCaption = NEW.PhotoCaption, PhotoComments = NEW.PhotoComments WHERE PhotoID = OLD.PhotoID;
END;
CREATE TRIGGER GetPhotoCommentsDelete INSTEAD OF DELETE ON GetPhotoComments BEGIN
	DELETE FROM PhotoComments WHERE PhotoID = OLD.PhotoID;
END;

-- One row per photo and category (photos in none have a null CategoryID); DayOfYear is the date
-- taken and TimeOfDay the time of day.
CREATE VIEW GetPhotoDetails AS SELECT Photos.ID, Photos.PhotoPath, Photos.PhotoFilename, Photos.ExifDateTime,
	Photos.Rating, date(Photos.ExifDateTime) AS DayOfYear, time(Photos.ExifDateTime) AS TimeOfDay,
	CategoryBindings.CategoryID, PhotoComments.PhotoCaption, PhotoComments.PhotoComments
	FROM (Photos LEFT JOIN CategoryBindings ON Photos.ID = CategoryBindings.PhotoID)
	LEFT JOIN PhotoComments ON Photos.ID = PhotoComments.PhotoID;
