-- Sample AlmeVo database for the MariaDB stand-in: a Users table and one procedure of each kind the generator tells apart.
CREATE TABLE Users
(
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(50) NOT NULL,
    Email VARCHAR(100),
    Phone VARCHAR(20),
    City VARCHAR(50),
    Country VARCHAR(50),
    Born DATETIME,
    Active BIT,
    Balance DECIMAL(10,2)
);

DELIMITER //

CREATE PROCEDURE GetUsers(IN userCity VARCHAR(50))
BEGIN
    SELECT Id, Name, Email FROM Users WHERE City = userCity;
END //

CREATE PROCEDURE DeactivateUser(IN userId INT, OUT changed INT)
BEGIN
    UPDATE Users SET Active = 0 WHERE Id = userId;
    SET changed = ROW_COUNT();
END //

CREATE PROCEDURE AddUser(IN userName VARCHAR(50), IN userEmail VARCHAR(100))
BEGIN
    INSERT INTO Users(Name, Email) VALUES(userName, userEmail);
    SELECT LAST_INSERT_ID();
END //

CREATE PROCEDURE GetUsersXml()
BEGIN
    SELECT Id, Name FROM Users /* FOR XML AUTO: MariaDB has none */;
END //

CREATE PROCEDURE SaveUser(IN userId INT, IN userName VARCHAR(50), IN userEmail VARCHAR(100),
    IN userPhone VARCHAR(20), IN userCity VARCHAR(50), IN userCountry VARCHAR(50),
    IN userBorn DATETIME, IN userActive BIT, IN userBalance DECIMAL(10,2))
BEGIN
    UPDATE Users SET Name = userName, Email = userEmail, Phone = userPhone, City = userCity,
        Country = userCountry, Born = userBorn, Active = userActive, Balance = userBalance
    WHERE Id = userId;
END //

CREATE PROCEDURE Deposit(IN userId INT, INOUT amount DOUBLE)
BEGIN
    UPDATE Users SET Balance = Balance + amount WHERE Id = userId;
    SET amount = amount * ROW_COUNT();
END //

DELIMITER ;
