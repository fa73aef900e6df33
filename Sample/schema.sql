-- The sample's tables: customers and their telephones in contacts.
create table if not exists customers (
    CustomerId int not null auto_increment primary key,
    Name varchar(50) not null,
    Description varchar(255)
);

create table if not exists contacts (
    CustomerId int not null,
    Tel varchar(20)
);
